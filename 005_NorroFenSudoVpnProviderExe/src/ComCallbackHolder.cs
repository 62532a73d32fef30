using System;

namespace NorroFen.SudoVpnProviderExe
{
    /// <summary>
    /// Holds a local reference to a COM interface without any marshalling. Only use when COM interface marshalling
    /// is not required. If COM interface has to be marshalled then use <see cref="GitComCallbackHolder{T}"/> instead.
    /// </summary>
    public class ComCallbackHolder<T> : IComCallbackHolder<T>, IDisposable
        where T : class
    {
        public ComCallbackHolder(string id)
        {
            Id = id;
        }

        /// <summary>
        /// Holds the callback to the caller made during a COM interface call.
        /// </summary>
        private T callback { get; set; }

        /// <inheritdoc/>
        public string Id { get; private set; }

        /// <inheritdoc/>
        public void Store(T comInterface)
        {
            // Replaces any earlier callback.
            this.callback = comInterface;
        }

        /// <inheritdoc/>
        public T Retrieve()
        {
            // Returns null until Store is called, and again after Revoke or Dispose.
            return this.callback;
        }

        /// <inheritdoc/>
        public void Revoke()
        {
            this.callback = null;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Only drops the local reference. Nothing is marshalled, so nothing else has to be
            // released.
            this.Revoke();
        }
    }
}
