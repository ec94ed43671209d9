using System;
using System.IO;
using Falcon.Startup;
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
        /// <summary>
        /// Arguments: [MODE [OPTIONS.json]], MODE one of Modes.Names; without a mode FlightGame
        /// waits in the free camera.
        /// </summary>
        public static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0].ToLowerInvariant() : null;
            if (args.Length > 1 && !File.Exists(args[1]))
            {
                Console.Error.WriteLine($"No such options file: {args[1]}");
                return 1;
            }

            Debug.Log($"Starting {Application.productName} {Application.version}, mode {mode ?? "none"}");
            Essentials essentials = SceneBuilder.BuildEssentials();
            if (mode != null)
            {
                Modes.Start(essentials, mode, args.Length > 1 ? File.ReadAllText(args[1]) : null);
            }

            PlayerLoopHost.Run(Console.In);
            return 0;
        }
    }
}
