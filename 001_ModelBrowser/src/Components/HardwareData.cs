/*
 * Defines a JSON record of five hardware identifier strings, whose JSON keys are set by
 * JsonProperty. Also provides a P/Invoke wrapper for the Win32 SetForegroundWindow call.
 */
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;
using System;

namespace ModelBrowser.Components
{
    public class HardwareData
    {
        [JsonProperty("biosId")]
        public string BiosId { get; set; }
        [JsonProperty("boardId")]
        public string BoardId { get; set; }
        [JsonProperty("cpuId")]
        public string CpuId { get; set; }
        [JsonProperty("diskId")]
        public string DiskId { get; set; }
        [JsonProperty("vidId")]
        public string VidId { get; set; }
    }
    class LibUser32
    {
        /// <summary>
        /// The result is marshalled from a Win32 BOOL; true means the window was brought to the
        /// foreground.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Bool)]
        [DllImport("USER32.DLL")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
