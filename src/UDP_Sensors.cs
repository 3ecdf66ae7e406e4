/*
 * Turns sensor input into navigation: integer messages from the UDP listener, or simulated key
 * presses, show the main menu and highlight the matching entry. The UDP subscription is made in
 * Start only when settings enable sensors, and is removed on destroy. The keyboard path ignores
 * that setting.
 */
using UnityEngine;
using System.Net.Sockets;

public class UDP_Sensors : MonoBehaviour
{
    public bool sensorsDisabled;

    public bool enableKeyboardSimulation = true;

    public void Start()
    {
        // Read once in Start, so a later settings reload does not change the subscription.
        if (Main.Instance.settings.enableSensors)
        {
            Debug.Log("Motion sensors enabled");
            UdpListener.OnMessage += UdpListener_OnMessage;
        }
    }

    void OnDestroy()
    {
        // Removing a handler that was never added leaves a C# event unchanged.
        UdpListener.OnMessage -= UdpListener_OnMessage;
    }

    void Update()
    {
        if(enableKeyboardSimulation)
            KeyboardSimulation();
    }

    void UdpListener_OnMessage(int message)
    {
        Debug.Log("received sensor message: " + message);
        // Messages are still logged while disabled but are otherwise ignored.
        if (sensorsDisabled) return;

        Main.Instance.ShowMainMenu();

        // Out-of-range values, including negatives, still show the menu but highlight nothing.
        if (message >= 0 && message < GammeDisplayManager.Instance.gammes.Length)
        {
            GammeDisplayManager.Instance.gammes[message].HighLight(true);
        }
    }
    
    void KeyboardSimulation()
    {
        if (Input.GetKeyDown(KeyCode.Space))
            Main.Instance.ShowMainMenu();

        // GetKey is true on every frame the key is held, so these calls repeat each frame;
        // ShowMainMenu's state check absorbs the repeats. Keys A, Z, E, R and T map to entries 0
        // to 4.
        if (Input.GetKey(KeyCode.A))
        {
            Main.Instance.ShowMainMenu();
            GammeDisplayManager.Instance.gammes[0].HighLight(true);
        }
        if (Input.GetKey(KeyCode.Z))
        {
            Main.Instance.ShowMainMenu();
            GammeDisplayManager.Instance.gammes[1].HighLight(true);
        }
        if (Input.GetKey(KeyCode.E))
        {
            Main.Instance.ShowMainMenu();
            GammeDisplayManager.Instance.gammes[2].HighLight(true);
        }
        if (Input.GetKey(KeyCode.R))
        {
            Main.Instance.ShowMainMenu();
            GammeDisplayManager.Instance.gammes[3].HighLight(true);
        }
        if (Input.GetKey(KeyCode.T))
        {
            Main.Instance.ShowMainMenu();
            GammeDisplayManager.Instance.gammes[4].HighLight(true);
        }
    }
}
