/*
 * Collects the P/Invoke declarations the program uses to reach GobiApi.dll, plus RtlZeroMemory
 * from kernel32 and the structs that describe USB composition data. The native functions return an
 * int status. Pointer parameters are declared unsafe, so callers need an unsafe context and fixed
 * or unmanaged buffers that stay valid for the whole call. SetLastError is false throughout, so
 * Marshal.GetLastWin32Error carries nothing from these calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;



namespace RenbeLia
{
    public static class NativeMethods
    {
        /// <summary>
        /// Every GobiApi import uses this constant, so the library is located by this file name at
        /// the first call. A missing DLL then shows up as a DllNotFoundException.
        /// </summary>
        private const string m_strDllName = "GobiApi.dll";

        /// <summary>
        /// Sequential layout with default packing gives 4 + 1 + 1 + 255 = 261 bytes, padded to 264
        /// by the 4-byte alignment of m_nVersion.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SWI_STRUCT_UsbCompInfo
        {
            public UInt32 m_nVersion; // Version number is 1
            public byte m_nCurrUsbComp; // option index for current USB Composition
            public byte m_nNumOfSupportedUsbComp; // Max num of supported USB composition
            /// <summary>
            /// The 255 entries cover the largest count that the byte m_nNumOfSupportedUsbComp can
            /// hold.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public byte[] m_nSupportedUsbComp; //List of supported USB option index
        };

        /// <summary>
        /// Five UInt32 fields make 20 bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SWI_STRUCT_GetHostInfComp
        {
            public UInt32 m_nVersion; // Version number is 1
            public UInt32 m_nVersion_1; // Version number is 1            
            public UInt32 m_nCfgType; 
            public UInt32 m_nCfgValue; 
            public UInt32 m_nValidBitmasks; 
        };
 
        /// <summary>
        /// A 4-byte message ID followed by a 512-byte inline array gives 516 bytes in total.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SWI_STRUCT_UsbCompInfoExt
        {
            public UInt32 m_nMsgId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
            public byte[] byte_array; 
        };


        /// <summary>
        /// DeviceID and DeviceKey are raw pointers, so the Unicode CharSet does no string
        /// conversion here. The caller must supply the native buffers and keep them alive.
        /// </summary>
        [DllImport(m_strDllName, EntryPoint = "QCWWAN2kConnect", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = false, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        internal static extern int QCWWAN2kConnect(IntPtr DeviceID, IntPtr DeviceKey);

        [DllImport(m_strDllName, EntryPoint = "QCWWAN2kEnumerateDevices", SetLastError = false, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe internal static extern int QCWWAN2kEnumerateDevices(byte* pDeviceSize, byte* pDevices);

        [DllImport(m_strDllName, EntryPoint = "QCWWANConnect", SetLastError = false, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe internal static extern int QCWWANConnect();

        [DllImport(m_strDllName, EntryPoint = "QCWWANDisconnect", SetLastError = false, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe internal static extern int QCWWANDisconnect();

        [DllImport(m_strDllName, EntryPoint = "ResetDevice", SetLastError = false, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe internal static extern int ResetDevice();

        /// <summary>
        /// stringSize is a byte, so the buffer length passed can be at most 255. The byte[] is
        /// pinned for the call, and the native side writes into it.
        /// </summary>
        [DllImport(m_strDllName, EntryPoint = "GetModelID", SetLastError = false, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe internal static extern int GetModelID(Byte stringSize,Byte [] pString);

        [DllImport(m_strDllName, EntryPoint = "GetSessionState", SetLastError = false, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe internal static extern int GetSessionState(UInt64* pState);

        [DllImport(m_strDllName, EntryPoint = "SwiGetUsbComp", SetLastError = false, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        unsafe internal static extern int SwiGetUsbComp(byte* pUsbComp, byte* pNumSupported, byte* pUsbCompList);

        /// <summary>
        /// Takes the composition option as a single byte by value. SwiGetUsbCompExt, by contrast,
        /// writes through a pointer to a caller-allocated buffer.
        /// </summary>
        [DllImport(m_strDllName, EntryPoint = "SwiSetUsbCompExt", SetLastError = false, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        internal static extern int SwiSetUsbCompExt( Byte nUsbComp );

        [DllImport(m_strDllName, EntryPoint = "SwiGetUsbCompExt", SetLastError = false, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
        internal static extern int SwiGetUsbCompExt(IntPtr pUsbComp);

        /// <summary>
        /// Fills length bytes starting at dst with zero.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlZeroMemory")]
        internal static extern void RtlZeroMemory(IntPtr dst, int length);
  
    }



}
