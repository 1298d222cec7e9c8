// The Unity player's part (headless engine stand-in): loads the first scene, then plays the commands read from standard input.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            System.Reflection.Assembly.Load("Game");
            var host = new Host(Console.Out);
            // A scene name in the arguments replaces the player's first scene.
            if (args.Length > 0) SceneManager.LoadScene(args[0]);
            else SceneManager.LoadScene(0);
            Engine.RunFrames(1);
            string line;
            while (!Engine.QuitRequested && (line = Console.In.ReadLine()) != null)
            {
                host.Run(line);
            }
            if (!Engine.QuitRequested)
            {
                Engine.RunSeconds(1f);
                Engine.Quit();
            }
            Console.Out.Flush();
            return 0;
        }
    }
}
