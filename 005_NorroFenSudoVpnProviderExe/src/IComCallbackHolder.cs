/*
 * Contract for holding a callback of type T under a string Id, with Retrieve, Revoke and disposal.
 */
using System;

namespace NorroFen.SudoVpnProviderExe
{
    public interface IComCallbackHolder<T> : IDisposable
    {
        string Id { get; }
        T Retrieve();
        void Revoke();
    }
}
