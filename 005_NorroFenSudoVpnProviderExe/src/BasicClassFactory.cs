/*
 * Implements a generic COM class factory that the service registers once for each class it
 * exposes. CreateInstance first checks the requested interface ID against the interfaces T
 * implements. It then builds a fresh T, wraps it in the caller's outer object when aggregation is
 * requested, and returns a raw interface pointer. A request for IUnknown skips the interface
 * lookup and is the only request allowed to aggregate. The IMarshal import declares the standard
 * marshalling interface so that Marshal can be used with it.
 */
using System;
using System.Runtime.InteropServices;

namespace NorroFen.SudoVpnProviderExe
{
    /// <summary>
    /// Indicates that whoever implements this interface knows how to handle COM marshalling.
    /// <remarks>
    /// The only reason why IMarshal exists is to allow us to use Marshal w/o complications.
    /// </remarks>
    /// </summary>
    [ComVisible(true)]
    [Guid("00000018-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    interface IMarshal
    {
        void GetUnmarshalClass(
            [In, MarshalAs(UnmanagedType.LPStruct)]
            Guid riid,
            [In, MarshalAs(UnmanagedType.U4)]
            int pv,
            [In, MarshalAs(UnmanagedType.U4)]
            int dwDestContext,
            [In, MarshalAs(UnmanagedType.U4)]
            int pvDestContext,
            [In, MarshalAs(UnmanagedType.U4)]
            int mshlflags,
            [Out, MarshalAs(UnmanagedType.LPStruct)]
            out Guid pCid);

        void GetMarshalSizeMax(
            [In, MarshalAs(UnmanagedType.LPStruct)]
            Guid riid,
            [In, MarshalAs(UnmanagedType.U4)]
            int pv,
            [In, MarshalAs(UnmanagedType.U4)]
            int dwDestContext,
            [In, MarshalAs(UnmanagedType.U4)]
            int pvDestContext,
            [In, MarshalAs(UnmanagedType.U4)]
            int mshlflags,
            [Out, MarshalAs(UnmanagedType.U4)]
            out int pSize);

        void MarshalInterface(
            [In, MarshalAs(UnmanagedType.Interface)]
            object pStm,
            [In, MarshalAs(UnmanagedType.LPStruct)]
            Guid riid,
            [In, MarshalAs(UnmanagedType.U4)]
            int pv,
            [In, MarshalAs(UnmanagedType.U4)]
            int dwDestContext,
            [In, MarshalAs(UnmanagedType.U4)]
            int pvDestContext,
            [In, MarshalAs(UnmanagedType.U4)]
            int mshlflags);

        /// <summary>
        /// PreserveSig keeps the HRESULT as the int return value instead of turning a failure into
        /// an exception.
        /// </summary>
        [PreserveSig()]
        int UnmarshalInterface(
            [In, MarshalAs(UnmanagedType.Interface)]
            object pStm,
            [In, MarshalAs(UnmanagedType.LPStruct)]
            Guid riid,
            [Out, MarshalAs(UnmanagedType.IUnknown)]
            out object ppvObj);

        void ReleaseMarshalData(
            [In, MarshalAs(UnmanagedType.Interface)]
            object pStm);

        void DisconnectObject(
            [In, MarshalAs(UnmanagedType.U4)]
            int dwReserved);
    }

    /// <summary>
    /// One factory instance serves every activation of T and creates a new object on each
    /// CreateInstance call, so T needs a public parameterless constructor.
    /// </summary>
    [ComVisible(true)]
    class BasicClassFactory<T> : IClassFactory where T : new()
    {
        static readonly Guid IID_IUnknown = Guid.Parse("00000000-0000-0000-C000-000000000046");

        public void CreateInstance(
            [MarshalAs(UnmanagedType.Interface)]
            object pUnkOuter,
            ref Guid riid,
            out System.IntPtr ppvObject)
        {
            // Validation runs before construction, so a rejected interface or aggregation request
            // never creates a T.
            var ifaceType = GetValidatedInterfaceType(typeof(T), ref riid, pUnkOuter);

            object comObject = new T();

            if (pUnkOuter != null)
            {
                // Reached only when riid is IUnknown, because validation throws
                // CLASS_E_NOAGGREGATION for any other interface that comes with an outer object.
                comObject = CreateAggregatedObject(pUnkOuter, comObject);
            }

            ppvObject = GetObjectAsInterface(comObject, ifaceType);
        }

        /// <summary>
        /// Server lifetime is not counted here; the class object stays registered until
        /// ComRegistration revokes it.
        /// </summary>
        public void LockServer([MarshalAs(UnmanagedType.Bool)] bool fLock) { /* noop */ }

        /// <summary>
        /// Returns typeof(object) as a marker meaning IUnknown; otherwise returns the implemented
        /// interface whose GUID equals riid.
        /// </summary>
        static Type GetValidatedInterfaceType(Type classType, ref Guid riid, object outer)
        {
            // No interface is the same as requesting IUnknown.
            if (riid == IID_IUnknown)
            {
                return typeof(object);
            }

            if (outer != null)
            {
                throw new COMException(String.Empty, unchecked((int)0x80040110));  // CLASS_E_NOAGGREGATION
            }

            // Copied into a local because a lambda cannot capture a ref parameter.
            Guid requestedGuid = riid;
            var requestedInterface = Array.Find(classType.GetInterfaces(), iface => iface.GUID == requestedGuid);

            if (requestedInterface == null)
            {
                // InvalidCastException carries E_NOINTERFACE (0x80004002), which is the HRESULT
                // the COM caller sees when T does not implement riid.
                throw new InvalidCastException();
            }

            return requestedInterface;
        }

        static IntPtr GetObjectAsInterface(object obj, Type interfaceType)
        {
            // This is the IUnknown marker from validation; the returned pointer holds a reference
            // that the caller must release.
            if (interfaceType == typeof(object))
            {
                return Marshal.GetIUnknownForObject(obj);
            }

            // Ignore mode bypasses any ICustomQueryInterface on the object and returns the
            // runtime-generated interface.
            var ptr = Marshal.GetComInterfaceForObject(obj, interfaceType, CustomQueryInterfaceMode.Ignore);
            if (ptr == IntPtr.Zero)
            {
                throw new InvalidCastException();
            }

            return ptr;
        }

        static object CreateAggregatedObject(object pUnkOuter, object comObject)
        {
            var outerPtr = Marshal.GetIUnknownForObject(pUnkOuter);
            try
            {
                var aggregatedPtr = Marshal.CreateAggregatedObject(outerPtr, comObject);

                return Marshal.GetObjectForIUnknown(aggregatedPtr);
            }
            finally
            {
                // Releases the reference that GetIUnknownForObject added, even when aggregation
                // throws.
                Marshal.Release(outerPtr);
            }
        }
    }
}
