/*
 * Declares P/Invoke bindings to seven exported functions of a native library. Each uses the cdecl
 * convention and returns an IntPtr whose meaning the native side defines. No managed logic lives
 * here. SetTarget takes two window handles and a size, and the image functions return their
 * results through ref parameters and a caller-supplied pointer.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace NhSMConfig
{
    public class SonicMapperDisplay
    {
        /// <summary>
        /// EntryPoint maps each managed name to the exported name, so the C# methods can carry an
        /// SMDisplay prefix that the library's exports lack.
        /// </summary>
        [DllImport("nhBriveriaU7CamoSMDisplayClient.dll", EntryPoint = "Init", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern IntPtr SMDisplayInit();

        [DllImport("nhBriveriaU7CamoSMDisplayClient.dll", EntryPoint = "Start", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern IntPtr SMDisplayStart();

        [DllImport("nhBriveriaU7CamoSMDisplayClient.dll", EntryPoint = "Stop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern IntPtr SMDisplayStop();

        [DllImport("nhBriveriaU7CamoSMDisplayClient.dll", EntryPoint = "OnPaint", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern IntPtr SMDisplayOnPaint();

        [DllImport("nhBriveriaU7CamoSMDisplayClient.dll", EntryPoint = "SetTarget", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern IntPtr SMDisplaySetTarget(IntPtr hWnd, IntPtr ParenthWnd, int Width, int Height);

        /// <summary>
        /// Width and height are passed by reference, so the native function can write the image
        /// size back. pImageData is a raw pointer, so the marshaller neither allocates nor copies a
        /// buffer, and the memory it points to belongs to the caller.
        /// </summary>
        [DllImport("nhBriveriaU7CamoSMDisplayClient.dll", EntryPoint = "GetCurrentImage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern IntPtr SMDisplayGetCurrentImage(ref int puWidth, ref int puHeight, IntPtr pImageData);

        /// <summary>
        /// The byte count comes back through the by-reference puBytes.
        /// </summary>
        [DllImport("nhBriveriaU7CamoSMDisplayClient.dll", EntryPoint = "GetCurrentImageBytes", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern IntPtr SMDisplayGetCurrentImageBytes(ref int puBytes);
    
    }
}
