/*
 * Declares P/Invoke entry points: two Kernel32 calls that steer where Windows looks for and loads
 * native modules, and cdecl functions in the native automation library for a licence check and
 * three locking codes. The locking-code functions return raw IntPtr pointers, so callers must
 * marshal the results themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace Acquire.Library.AcquireLink
{
    internal static class AcquireNativeMethods
    {
        internal const string DllName = "Acquire.Automation.dll";

        [DllImport("Kernel32.dll")]
        internal static extern IntPtr LoadLibrary(string path);

        [DllImport("Kernel32.dll")]
        internal static extern void SetDllDirectory(string path);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CheckCachingLicence();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetLockingCode();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetLocalMachineLockingCode();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetServerLockingCode();
    }
}
