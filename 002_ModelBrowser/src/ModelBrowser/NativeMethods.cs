/*
 * Declares user32's SetForegroundWindow through P/Invoke, returning whether the window was brought
 * forward.
 */
using System;
using System.Runtime.InteropServices;

namespace ModelBrowser
{
    internal class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("USER32.DLL", EntryPoint = "SetForegroundWindow")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
