/*
 * Declares the ole32 CoCreateInstance entry point so managed code can create a COM object by class
 * GUID and get a raw interface pointer.
 */
using System;
using System.Runtime.InteropServices;

internal static class ComInterop
{
    /// <summary>
    /// The HRESULT comes back as a plain int and is never turned into an exception. On success, the
    /// caller owns one reference in ppv and must release it.
    /// </summary>
    [DllImport("ole32.dll")]
    static internal extern int CoCreateInstance(
        [In] ref Guid rclsid,
        [MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter,
        uint dwClsContext,
        [In] ref Guid riid,
        out IntPtr ppv);
}
