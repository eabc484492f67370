/*
 * Imports the user32 functions that read and set a window's placement, together with the matching
 * WINDOWPLACEMENT layout for marshalling.
 */
using System;
using System.Runtime.InteropServices;

namespace PhotoLabQc
{
    internal static class NativeMethods
    {

        [DllImport("user32.dll")]
        static internal extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        static internal extern bool GetWindowPlacement(IntPtr hWnd,
                                             out WINDOWPLACEMENT lpwndpl);
    }
    [Serializable]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Win32 expects this field to hold the structure's size before either call is made.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }
}
