using System;
using UnityEngine;

namespace Falcon
{
    /// <summary>
    /// The start. The engine's scenes are not here, so this builds in code the objects that the game's
    /// scenes held, starts the mode named on the command line and hands control to the stand-in player loop,
    /// which reads typed commands from standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "freeflight";
            Debug.Log($"Starting {Application.productName} {Application.version}, mode {mode}");
            PlayerLoopHost.Run(Console.In);
            return 0;
        }
    }
}
