/*
 * Receives UDP datagrams on a background thread, parses each one as an integer and queues it.
 * Update drains the queue on the main thread and raises the static OnMessage event for each value.
 * A lock guards the queue shared by the two threads. OnEnable starts the receive loop and
 * OnDisable stops it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
public class UdpListener : MonoBehaviour
{
    public delegate void MessageHandler(int message);
    public static event MessageHandler OnMessage;

    private Thread receiveThread;
    private UdpClient client;
    private bool isRunning;

    public int port = 12345;

    private Queue<int> messageQueue = new Queue<int>();
    private object messageQueueLock = new object();

    public void OnEnable()
    {
        receiveThread = new Thread(new ThreadStart(ReceiveData));
        // As a background thread it does not keep the process alive at exit.
        receiveThread.IsBackground = true;
        isRunning = true;
        receiveThread.Start();
    }

    public void OnDisable()
    {
        isRunning = false;
        // Closing the socket makes the blocked Receive throw, and the loop then exits because
        // isRunning is now false.
        client.Close();
    }

    public void Update()
    {
        lock (messageQueueLock)
        {
            // Handlers run while the lock is held, so the receive thread waits to enqueue until
            // they return.
            while (messageQueue.Count > 0)
            {
                int message = messageQueue.Dequeue();
                if (OnMessage != null)
                    OnMessage(message);
            }
        }
    }

    void ReceiveData()
    {
        // Created on the receive thread and bound to the port on all local addresses.
        client = new UdpClient(port);
        while (isRunning)
        {
            try
            {
                IPEndPoint anyIP = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = client.Receive(ref anyIP);

                string text = Encoding.UTF8.GetString(data);

                try
                {
                    // Payloads such as "2" or "2\n" parse, since surrounding white space is
                    // allowed; any other payload is logged and dropped.
                    int result = int.Parse(text);
                    lock(messageQueueLock) 
                    {
                        messageQueue.Enqueue(result);
                    }
                }
                catch (Exception)
                {
                    Debug.LogWarning("received non int message");
                }

            }
            catch (SocketException)
            {
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
    }
}
