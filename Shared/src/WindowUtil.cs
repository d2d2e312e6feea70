/*
 * Removes Close from the console window's system menu on Windows by chaining the imports: the
 * console's window handle, then its system menu, then deletion of the close command.
 */
using System;
using System.Runtime.InteropServices;

namespace Shared
{
    public static class WindowUtil
    {
        private const uint SC_CLOSE = 0xF060;
        /// <summary>
        /// With this flag, DeleteMenu treats Position as a command id, not a menu index.
        /// </summary>
        private const uint MF_BYCOMMAND = 0x0;

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr Window, bool Revert);
        [DllImport("user32.dll")]
        private static extern bool DeleteMenu(IntPtr Menu, uint Position, uint Flags);

        /// <summary>
        /// Removes Close from the console window's system menu; other systems have no such menu.
        /// </summary>
        public static void DisableCloseButton()
        {
            if (!OperatingSystem.IsWindows()) return;
            DeleteMenu(GetSystemMenu(GetConsoleWindow(), false), SC_CLOSE, MF_BYCOMMAND);
        }
    }
}
