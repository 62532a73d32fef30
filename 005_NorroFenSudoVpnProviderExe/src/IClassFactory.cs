/*
 * Managed declaration of the standard COM class factory interface, under its fixed well-known IID,
 * with layout matching the native vtable.
 */
using System;
using System.Runtime.InteropServices;

namespace NorroFen.SudoVpnProviderExe
{
    /// <summary>
    /// Definiton of <see cref="IClassFactory"/> can be found at
    /// https://docs.microsoft.com/en-us/windows/win32/api/unknwn/nn-unknwn-iclassfactory
    /// </summary>
    [ComImport]
    [Guid("00000001-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(false)]
    internal interface IClassFactory
    {
        /// <summary>
        /// No PreserveSig is set, so a failing HRESULT surfaces as an exception. pUnkOuter is null
        /// unless aggregating.
        /// </summary>
        void CreateInstance(
            [MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
            ref Guid riid,
            out IntPtr ppvObject);

        /// <summary>
        /// Lock calls made with true must each be balanced by a later call with false.
        /// </summary>
        void LockServer([MarshalAs(UnmanagedType.Bool)] bool fLock);
    }
}
