/*
 * Starts the cluster server, runs until the operator ends it, then shuts it down. Core objects are
 * built in a fixed order, and any failure there exits with code 1. Registering the cluster and
 * starting the listener come next; a failure there only sets Error. WaitForExit blocks on console
 * keys, after which the cluster is removed from the pool, the listener is stopped and the process
 * exits with code 0, while other classes reach each service through the static fields.
 */
using System;
using System.Net.Sockets;
using Shared;
using System.Collections.Generic;
using JoltEnvironment.Sql;

namespace ClusterServer
{
    internal class Program
    {
        public const string Module = "ClusterServer";

        public static Configuration Config;
        public static LogHandler Logger;
        public static SessionManager SessionManager;
        public static DatabaseManager DatabaseManager;
        public static ClientManager ClientManager;
        public static NetworkHandler Network;
        public static ClusterManager ClusterManager;

        /// <summary>
        /// Set when the start-up services fail; WaitForExit then returns at the next key press.
        /// </summary>
        public static bool Error = false;

        static void Main()
        {
            WindowUtil.DisableCloseButton();
            TitleMonitor.Initialize(Module);
            TitleMonitor.Start();
            GarbageCollection.Start(); //To clean sockets in TIMEWAIT.

            Console.WriteLine();
            Console.WriteLine("   Initialization has been started.");
            Console.WriteLine();

            //Initialize produce
            try
            {
                // The logger is built first because each later step and the catch below write to
                // it.
                Logger = new LogHandler(Module);
                Logger.Write(LogType.INITIALIZE, "LogHandler has been initialized.");

                Config = new Configuration(@"Configuration\ClusterServer.conf");
                Logger.Write(LogType.INITIALIZE, "Configuration has been loaded.");

                SessionManager = new SessionManager();
                Logger.Write(LogType.INITIALIZE, "SessionManager has been initialized.");

                DatabaseManager = new DatabaseManager();
                Logger.Write(LogType.INITIALIZE, "DatabaseManager has been initialized.");

                ClientManager = new ClientManager();
                Logger.Write(LogType.INITIALIZE, "ClientManager has been initialized.");

                // Passes ClientManager.HandleConnection as the accept callback on port 28000, so
                // ClientManager has to exist first.
                Network = new NetworkHandler("Any", 28000, ClientManager.HandleConnection);
                Logger.Write(LogType.INITIALIZE, "NetworkHandler has been initialized.");

                ClusterManager = new ClusterManager();
                Logger.Write(LogType.INITIALIZE, "ClusterManager has been initialized.");
            }
            catch (Exception E)
            {
                Logger.Write(LogType.CRITICAL, "Failed to initialize core.");
                Logger.Crash(E);
                Environment.Exit(1);
            }

            Console.WriteLine();
            Console.WriteLine("   Initialization has been completed.");
            Console.WriteLine();

            //Non-critical start-up procedure
            try
            {
                // Joining the pool and listening sit outside the core block, so a failure here
                // keeps the process up until a key is pressed.
                ClusterManager.Add();
                Logger.Write(LogType.INITIALIZE, "Cluster has been added to server pool.");

                Network.Start();
                Logger.Write(LogType.INITIALIZE, "Listening for incoming clients.");
            }
            catch (Exception E)
            {
                Logger.Write(LogType.CRITICAL, "Failed to start services.");
                Logger.Crash(E);

                Error = true;
            }

            Console.WriteLine();
            Console.WriteLine("   Output has been started.");
            Console.WriteLine();

            WaitForExit();

            Console.WriteLine();
            Console.WriteLine("   Exit handling has been started.");
            Console.WriteLine();

            //Non-critical exit procedure
            try
            {
                // This runs even when start-up failed, so both calls may fail and are only logged.
                ClusterManager.Remove();
                Logger.Write(LogType.INITIALIZE, "Cluster has been removed from server pool.");

                Network.Stop();
                Logger.Write(LogType.INITIALIZE, "Stopped listening for incoming clients.");
            }
            catch (Exception E)
            {
                Logger.Crash(E);
            }

            Console.WriteLine();
            Console.WriteLine("   Exit handling has been completed.");
            Console.WriteLine();
            Environment.Exit(0);
        }
        /// <summary>
        /// Recurses once per key press and returns on Escape, or on any key when Error is set.
        /// </summary>
        static void WaitForExit()
        {
            if (Console.ReadKey(true).Key == ConsoleKey.Escape || Error) return;
            WaitForExit();
            return;
        }
    }
}
