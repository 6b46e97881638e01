/*
 * Declares kernel32 entry points for late binding to a native library: LoadLibrary yields a module
 * handle, GetProcAddress resolves an exported function from that handle by name, and FreeLibrary
 * releases the handle afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace IQ_FW_Update
{
    internal static class NativeMethods
    {
        // https://msdn.microsoft.com/en-us/library/windows/desktop/ms680208(v=vs.85).aspx
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        // https://msdn.microsoft.com/en-us/library/windows/desktop/ms683212(v=vs.85).aspx
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        // https://msdn.microsoft.com/en-us/library/windows/desktop/ms683152(v=vs.85).aspx
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
