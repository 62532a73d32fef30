using System.Runtime.InteropServices;

/// <summary>
/// Microsoft COM <see cref="IGlobalInterfaceTable"/> definition.
/// </summary>
/// <remarks>
/// Definition pulled from
/// https://docs.microsoft.com/en-us/windows/win32/api/objidl/nn-objidl-iglobalinterfacetable
/// with importance placed on the Interop attributes.
/// </remarks>
[ComImport]
[Guid("00000146-0000-0000-C000-000000000046")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
interface IGlobalInterfaceTable
{
    /// <summary>
    /// Member order must match the native vtable; reordering or inserting members makes calls land
    /// in the wrong slot.
    /// </summary>
    int RegisterInterfaceInGlobal(
        [MarshalAs(UnmanagedType.IUnknown)] object pUnk,
        ref System.Guid riid,
        out int pdwCookie);

    /// <summary>
    /// A cookie from RegisterInterfaceInGlobal stays valid until it is revoked here.
    /// </summary>
    int RevokeInterfaceFromGlobal(int dwCookie);

    int GetInterfaceFromGlobal(
        int dwCookie,
        ref System.Guid riid,
        [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
}
