/*
 * Writes time-stamped lines to the console, tagged with the LogType name. A LogHandler keeps a
 * module name that only Crash puts into its text, and DumpPacket prints a packet's bytes as hex
 * pairs joined by dashes.
 */
using System;

namespace Shared
{
    public enum LogType
    {
        INITIALIZE,
        CRITICAL,
        ERROR,
        NOTICE,
        Normal,
        Error,
        Server,
        Debug
    }

    public class LogHandler
    {
        private string Module;

        public LogHandler(string Module)
        {
            this.Module = Module;
        }

        public void Write(LogType Type, string Message, params object[] Arguments)
        {
            // Message is treated as a format string only when arguments are given, so braces in a
            // message without arguments print as they are.
            if (Arguments.Length > 0) Message = String.Format(Message, Arguments);
            Console.WriteLine("[{0:HH:mm:ss}] [{1}] {2}", DateTime.Now, Type, Message);
        }
        public void Crash(Exception E)
        {
            this.Write(LogType.CRITICAL, "{0} caught an exception:{1}{2}", this.Module, Environment.NewLine, E);
        }
        public void DumpPacket(int Header, DataPacket Packet)
        {
            this.Write(LogType.Debug, "Packet 0x{0:X8} ({1} bytes): {2}", Header, Packet.Size, BitConverter.ToString(Packet.Buffer, 0, Packet.Size));
        }
    }
}
