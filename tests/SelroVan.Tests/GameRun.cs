using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Mirror;
using SelroVan.Game;
using SelroVan.Net;
using SelroVan.Persistence;
using UnityEngine;
using UnityPlayer;

namespace SelroVan.Tests
{
    /// <summary>
    /// The game started as the stand-in player starts it (its scene, then frames), with a command
    /// line of the test's own, in a temporary working directory holding a copy of the shipped
    /// StreamingAssets.
    /// </summary>
    internal sealed class GameRun : IDisposable
    {
        /// <summary>The account, character and start that most tests play with.</summary>
        public static readonly string[] Host =
        {
            "--host", "--autologin", "--account", "alice", "--password", "secret1",
            "--character", "Alice", "--class", "warrior", "--race", "tieran human",
        };

        /// <summary>The host's command line for another character of alice's, created with the class.</summary>
        public static string[] HostAs(string character, string className) =>
            Host.Take(6).Concat(new[] { "--character", character, "--class", className, "--race", "tieran human" }).ToArray();

        /// <summary>A run whose config names alice the implementor, started with the command line.</summary>
        public static GameRun Staff(params string[] commandLine)
        {
            var run = new GameRun();
            File.WriteAllText(Path.Combine(run.Folder, "selrovan-server.cfg"), "implementor = alice\n");
            run.Start(commandLine);
            return run;
        }

        private readonly string previousDirectory = Directory.GetCurrentDirectory();
        private bool stopped;

        /// <summary>The working directory: the config, the database and Assets are here.</summary>
        public string Folder { get; }

        /// <summary>The scene's network manager.</summary>
        public SelroVanNetworkManager Manager { get; private set; }

        /// <summary>Starts the game with the command line (the program's own flags); with none, it is left to <see cref="Start"/>.</summary>
        public GameRun(params string[] commandLine)
        {
            Folder = Path.Combine(Path.GetTempPath(), "selrovan-run-" + Guid.NewGuid().ToString("N"));
            CopyFolder(ShippedStreamingAssets(), Path.Combine(Folder, "Assets", "StreamingAssets"));
            if (commandLine.Length > 0) Start(commandLine);
        }

        /// <summary>
        /// Loads the scene in the working directory and runs frames until the start is done: with
        /// --character, until the character stands in the world.
        /// </summary>
        public void Start(params string[] commandLine)
        {
            Directory.SetCurrentDirectory(Folder);
            stopped = false;
            Scene.Load();
            Manager = UnityEngine.Object.FindObjectsByType<SelroVanNetworkManager>(FindObjectsSortMode.None).Single();
            Manager.Options = CommandLineOptions.Parse(new[] { "player" }.Concat(commandLine).ToArray());
            Frames(3);
            for (int i = 0; i < 20 && Manager.Options.AutoSelectCharacter && NetworkClient.localPlayer == null; i++) Frames(1);
        }

        /// <summary>Ends the game as quitting does: OnApplicationQuit on every script, then every object goes.</summary>
        public void Stop()
        {
            if (stopped) return;
            stopped = true;
            EngineLoop.Shutdown();
        }

        /// <summary>Runs frames; game time advances by one fixed step each.</summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineLoop.RunFrame();
        }

        /// <summary>The local player's character.</summary>
        public SelroVan.Rules.Character Player => NetworkClient.localPlayer.GetComponent<CharacterView>().Character;

        /// <summary>Types the line into the console, as Enter and typing do, and runs frames for the answer.</summary>
        public void Type(string line)
        {
            StandInDevices.PressKey("enter", 0f);
            Frames(1);
            StandInDevices.Type(line);
            Frames(3);
        }

        /// <summary>Every visible text on the stand-in screen, joined.</summary>
        public string Screen => string.Join("\n", StandInDevices.VisibleTexts());

        public void Dispose()
        {
            Stop();
            Directory.SetCurrentDirectory(previousDirectory);
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        private static string ShippedStreamingAssets([CallerFilePath] string here = "")
        {
            string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", ".."));
            return Path.Combine(root, "Assets", "StreamingAssets");
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string sub in Directory.GetDirectories(from)) CopyFolder(sub, Path.Combine(to, Path.GetFileName(sub)));
        }
    }
}
