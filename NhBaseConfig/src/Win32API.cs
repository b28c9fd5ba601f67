/*
 * Holds user32 imports and message constants, plus helpers for this library's window messaging.
 * GetWindowClass reads a window's class name for the launcher search. IntPtrAlloc and IntPtrFree
 * manage the unmanaged HGlobal blocks that carry WM_COPYDATA payloads and the COPYDATASTRUCT
 * itself. Each block from IntPtrAlloc or AllocHGlobal must be released once through IntPtrFree.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace NhBaseConfig
{
    public class Win32API
    {
        public const int LBN_SELCHANGE = 1;
        public const int WM_COMMAND = 0x0111;
        public const int WM_PAINT = 0x000F;

        //Listbox Messages
        public const int LB_GETCURSEL = 0x0188;
        public const int LB_GETTEXTLEN = 0x018A;
        public const int LB_ADDSTRING = 0x0180;
        public const int LB_GETTEXT = 0x0189;
        public const int LB_DELETESTRING = 0x0182;
        public const int LB_GETCOUNT = 0x018B;

        /// <summary>
        /// WM_COPYDATA has lParam point to a COPYDATASTRUCT. The system copies cbData bytes from
        /// lpData into the receiving process.
        /// </summary>
        public const int WM_COPYDATA = 0x004A;//74

        public const int SW_MAXIMIZE = 0x03;
        public const int SW_SHOWNORMAL = 0x01;

        /// <summary>
        /// Field order must stay dwData, cbData, lpData to match the native COPYDATASTRUCT.
        /// Sequential layout keeps that order when the struct is marshaled. dwData is pointer-sized
        /// (ULONG_PTR), as natively, so the layout holds in 32-bit and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public Int32 cbData;       // Taille du message en octet
            public IntPtr lpData;     // Message
        }


        /// <summary>
        /// Called once per top-level window by EnumWindows. Returning false stops the enumeration.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, Int32 cmdShow);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int SendMessage(IntPtr hwnd, int msg, int wParam, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, string lParam);

        /// <summary>
        /// Marshals the struct by reference, so no manual allocation is needed. NhLauncher uses the
        /// IntPtr overload instead.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern Int32 SendMessage(IntPtr hWnd, Int32 Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int PostMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern Int32 PostMessage(IntPtr hWnd, Int32 Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        public static extern int GetWindowText(int hWnd, StringBuilder title, int size);

        [DllImport("user32.dll")]
        public static extern int GetClassName(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpClassName, Int32 nMaxCount);

        [DllImport("user32.dll")]
        public static extern int GetWindowModuleFileName(int hWnd, StringBuilder title, int size);

        [DllImport("user32.dll")]
        public static extern int EnumWindows(EnumWindowsProc ewp, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern Boolean IsWindowVisible(int hWnd);

        /// <summary>
        /// The buffer holds 255 characters. GetClassName truncates longer class names to fit.
        /// </summary>
        public static String GetWindowClass(IntPtr hwnd)
        {
            StringBuilder lpClassName = new StringBuilder(255);
            GetClassName(hwnd, lpClassName, 255);
            return (lpClassName.ToString());
        }

        /// <summary>
        /// Marshal.SizeOf uses the runtime type of param. A uint or float takes 4 bytes, and a
        /// COPYDATASTRUCT takes 24 bytes in a 64-bit process. The caller owns the block and must
        /// pass it to IntPtrFree.
        /// </summary>
        public static IntPtr IntPtrAlloc<T>(T param)
        {
            var buffer = Marshal.AllocHGlobal(Marshal.SizeOf(param));
            Marshal.StructureToPtr(param, buffer, false);
            return buffer;
        }

        public static void IntPtrFree(IntPtr preAllocated)
        {
            // A zero pointer raises an exception instead of being ignored, so callers without a
            // buffer must not call this method.
            Boolean IsNull = IntPtr.Zero == preAllocated;
            if (IsNull)
            {
                throw new Exception("Go Home");
            }
            // FreeHGlobal matches the AllocHGlobal used by IntPtrAlloc and by the array setters.
            Marshal.FreeHGlobal(preAllocated);
            preAllocated = IntPtr.Zero;
        }
    }
}
