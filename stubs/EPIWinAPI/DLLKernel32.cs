// Stand-in for the Windows kernel32 global-memory calls (EPIWinAPI). The blocks are real
// unmanaged memory; handles are small numbers from a table, not addresses, so that callers may
// carry them in an int.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EPIWinAPI
{
    public static class DLLKernel32
    {
        private static readonly Dictionary<int, IntPtr> s_blocks = new Dictionary<int, IntPtr>();
        private static int s_nextHandle = 0;

        public static IntPtr GlobalAlloc(uint uFlags, UIntPtr dwBytes)
        {
            lock (s_blocks)
            {
                IntPtr p = Marshal.AllocHGlobal((IntPtr)(long)dwBytes.ToUInt64());
                s_blocks[++s_nextHandle] = p;
                return new IntPtr(s_nextHandle);
            }
        }

        // An unknown handle gives IntPtr.Zero, as the real call does.
        public static IntPtr GlobalLock(IntPtr hMem)
        {
            lock (s_blocks)
            {
                IntPtr p;
                return s_blocks.TryGetValue(hMem.ToInt32(), out p) ? p : IntPtr.Zero;
            }
        }

        public static bool GlobalUnlock(IntPtr hMem)
        {
            return false;
        }

        // Returns IntPtr.Zero on success and the handle itself when it is unknown.
        public static IntPtr GlobalFree(IntPtr hMem)
        {
            lock (s_blocks)
            {
                IntPtr p;
                if (!s_blocks.TryGetValue(hMem.ToInt32(), out p))
                    return hMem;
                s_blocks.Remove(hMem.ToInt32());
                Marshal.FreeHGlobal(p);
                return IntPtr.Zero;
            }
        }
    }
}
