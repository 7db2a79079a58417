/*
 * P/Invoke into user32's SetForegroundWindow to bring a window to the front.
 */
using System;
using System.Runtime.InteropServices;

namespace ModelBrowser.Components
{
  internal class LibUser32
  {
    [DllImport("USER32.DLL")]
    internal static extern bool SetForegroundWindow(IntPtr hWnd);
  }
}
