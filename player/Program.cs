using System;
using System.Linq;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The start: builds the scene, then runs the typed commands of standard input, one a line, until
    /// its end. Arguments: [DATA_FOLDER] [--port N] [--generate].
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int portAt = Array.IndexOf(args, "--port");
            int port = portAt >= 0 ? int.Parse(args[portAt + 1]) : 12345;
            string data = args.Where((a, i) => !a.StartsWith("--") && (portAt < 0 || i != portAt + 1)).FirstOrDefault()
                ?? Scene.DefaultDataFolder();
            var scene = new Scene(data, port, args.Contains("--generate"));
            Console.WriteLine("ready: data " + Application.streamingAssetsPath + ", sensors on UDP port " + port);
            var commands = new Commands(scene, Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Execute(line);
            }
        }
    }
}
