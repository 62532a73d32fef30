/*
 * Keeps a COM callback in the process-wide Global Interface Table so that any apartment can later
 * fetch a usable reference to it. The constructor creates the table object. Store registers the
 * interface under the IID taken from T's Guid and keeps the returned cookie, and Retrieve asks the
 * table for that cookie. Revoke removes the entry and resets the cookie to -1. Store must be
 * called before Retrieve.
 */
using System;
using System.Runtime.InteropServices;

namespace NorroFen.SudoVpnProviderExe
{
    /// <summary>
    /// Uses the Global Interface Table (GIT) to store and return a proxy to a COM interface proxy. This must be used, 
    /// instead of <see cref="ComCallbackHolder{T}"/>, when COM interface is to be marshalled to other threads or apartments.
    /// </summary>
    internal class GitComCallbackHolder<T> : IComCallbackHolder<T>, IDisposable
        where T : class
    {
        private const uint CLSCTX_INPROC_SERVER = 1;

        /// <summary>
        /// CLSID and IID of the standard system Global Interface Table.
        /// </summary>
        private static readonly Guid CLSID_StdGlobalInterfaceTable = new Guid("00000323-0000-0000-C000-000000000046");
        private static readonly Guid IID_IGlobalInterfaceTable = new Guid("00000146-0000-0000-C000-000000000046");

        private readonly IGlobalInterfaceTable _git;

        /// <inheritdoc/>
        public string Id { get; private set; }

        /// <summary>
        /// A value of -1 means nothing is registered: Retrieve throws and Revoke does nothing.
        /// </summary>
        private int _cookie = -1;

        public GitComCallbackHolder(string id)
        {
            this.Id = id;

            // Get a reference to the Global Interface Table (GIT)
            // See https://msdn.microsoft.com/en-us/library/windows/desktop/ms678433(v=vs.85).aspx
            using (new ComApartmentScope())
            {
                Guid clsid = CLSID_StdGlobalInterfaceTable;
                Guid riid = IID_IGlobalInterfaceTable;
                // Created in-process, asking only for IGlobalInterfaceTable; a failing HRESULT
                // throws before _git is set.
                int hr = ComInterop.CoCreateInstance(ref clsid, null, CLSCTX_INPROC_SERVER, ref riid, out IntPtr unknownPtr);
                if (hr < 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }
                _git = (IGlobalInterfaceTable)Marshal.GetTypedObjectForIUnknown(unknownPtr, typeof(IGlobalInterfaceTable));
                // The runtime wrapper holds its own reference, so the raw pointer from
                // CoCreateInstance is released here.
                Marshal.Release(unknownPtr);
            }
        }

        /// <inheritdoc/>
        public void Store(T comInterface)
        {
            using (new ComApartmentScope()) 
            {
                if (comInterface == null)
                {
                    throw new ArgumentNullException(nameof(comInterface));
                }

                // T must carry a Guid attribute equal to the COM interface's IID, because that
                // GUID is registered here and requested again in Retrieve.
                Guid riid = typeof(T).GUID;

                int hr = _git.RegisterInterfaceInGlobal(
                    pUnk: comInterface,
                    riid: ref riid,
                    pdwCookie: out _cookie);

                if (hr < 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }
            }
        }

        /// <inheritdoc/>
        public T Retrieve()
        {
            if (_cookie == -1)
            {
                throw new InvalidOperationException("No interface has been stored.");
            }
            Guid riid = typeof(T).GUID;
            // The table returns an interface that is valid in the calling thread's apartment,
            // which is a proxy when that apartment differs from the one where Store ran.
            int hr = _git.GetInterfaceFromGlobal(
                dwCookie: _cookie,
                riid: ref riid,
                ppv: out Object comInterface);

            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

            // A result that is not a T, such as null, raises InvalidCastException.
            T result = comInterface as T;
            if (result == null)
            {
                throw new InvalidCastException("Failed to retrieve interface from GIT.");
            }
            return result;
        }

        /// <inheritdoc/>
        public void Revoke()
        {
            using (new ComApartmentScope())
            {
                // Safe to call repeatedly: after the first call the cookie is -1, so calling
                // Dispose after Revoke does nothing more.
                if (_cookie != -1)
                {
                    _git.RevokeInterfaceFromGlobal(_cookie);
                    _cookie = -1;
                }
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.Revoke();
        }
    }
}
