/*
 * Entry point that builds the services in dependency order, publishes the world row and starts
 * listening. It then waits at the console until Escape and shuts down in reverse order. Every
 * service is a static field, so the other classes reach each other through Program. A failure
 * while building services exits with code 1. A failure while starting them sets Error, and the
 * next key press then leads into the shutdown path.
 */
using System;
using System.Net.Sockets;

using Shared;

namespace WorldServer
{
    internal class Program
    {
        public const string Module = "WorldServer";

        /// <summary>
        /// Set when starting services fails; WaitForExit then returns on any key.
        /// </summary>
        public static bool Error = false;

        public static Configuration Config;
        public static LogHandler Logger;
        public static SessionManager SessionManager;
        public static DatabaseManager DatabaseManager;
        public static ClientManager ClientManager;
        public static NetworkHandler Network;
        public static WorldManager WorldManager;

        static void Main()
        {
            WindowUtil.DisableCloseButton();
            TitleMonitor.Initialize(Module);
            TitleMonitor.Start();
            GarbageCollection.Start();
            Console.WriteLine();
            Console.WriteLine("   Initialization has been started.");
            Console.WriteLine();

            /* Start module without dropping. */
            try
            {
                /* Initialize utilities. */
                Logger = new LogHandler(Module);
                // The logger is built first because every later step, and the catch below, writes
                // through it.
                Logger.Write(LogType.Normal, "LogHandler has been initialized.");

                Config = new Configuration("Configuration\\WorldServer.conf");
                Logger.Write(LogType.Normal, "Configuration has been loaded.");

                SessionManager = new SessionManager();
                Logger.Write(LogType.Normal, "SessionManager has been initialized.");

                DatabaseManager = new DatabaseManager();
                Logger.Write(LogType.Normal, "DatabaseManager has been initialized.");

                /* Initialize managers and networks. */
                ClientManager = new ClientManager();
                Logger.Write(LogType.Normal, "ClientManager has been initialized.");

                // HandleConnection is bound to the ClientManager instance, so ClientManager must
                // already exist when this delegate is created.
                Network = new NetworkHandler("Any", 15400, ClientManager.HandleConnection);
                Logger.Write(LogType.Normal, "NetworkHandler has been initialized.");

                // WorldManager reads Config and builds the PacketHandler, which logs through
                // Logger, so it needs both set up above.
                WorldManager = new WorldManager();
                Logger.Write(LogType.Normal, "ClusterManager has been initialized.");
            }
            catch (Exception e)
            {
                /* An error within the above stack causes the core to EXIT. */
                Logger.Write(LogType.Error, "Failed to initialize core.");
                Logger.Crash(e);

                // Exit code 1 marks a failed start.
                Environment.Exit(1);
            }

            Console.WriteLine();
            Console.WriteLine("   Initialization has been completed.");
            Console.WriteLine();

            /* Initialize module. */
            try
            {
                // The world row is published before listening begins, and at shutdown it is
                // removed before listening stops.
                WorldManager.Add();
                Logger.Write(LogType.Normal, "World has been added to server pool.");

                Network.Start();
                Logger.Write(LogType.Normal, "Listening for incoming clients.");
            }
            catch (Exception e)
            {
                Logger.Write(LogType.Error, "Failed to start services.");
                Logger.Crash(e);

                Error = true;
            }

            Console.WriteLine();
            Console.WriteLine("   Output has been started.");
            Console.WriteLine();

            WaitForExit();

            Console.WriteLine();
            Console.WriteLine("   Exit handling has been started.");
            Console.WriteLine();

            try
            {
                // Shutdown runs even after a failed start; any errors are only logged.
                WorldManager.Remove();
                Logger.Write(LogType.Normal, "World has been removed from server pool.");

                Network.Stop();
                Logger.Write(LogType.Normal, "Stopped listening for incoming clients.");
            }
            catch (Exception e)
            {
                Logger.Crash(e);
            }

            Console.WriteLine();
            Console.WriteLine("   Exit handling has been completed.");
            Console.WriteLine();

            // Environment.Exit ends the process even though the ClientManager threads never stop
            // on their own.
            Environment.Exit(0);
        }

        private static void WaitForExit()
        {
            // ReadKey blocks first, so even with Error set the method returns only after a key
            // press; any other key recurses once more.
            if (Console.ReadKey(true).Key == ConsoleKey.Escape || Error)
                return;

            WaitForExit();
        }
    }
}
