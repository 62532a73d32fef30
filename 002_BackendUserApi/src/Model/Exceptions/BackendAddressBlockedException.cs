/*
 * Raised by HttpClientManager when the current base host has no resolved IPs or none of them
 * answers. Unlike a timeout, it does not start failover to another backend.
 */
using System;
using System.Runtime.Serialization;

namespace Backend.UserApi.Model.Exceptions
{
    [Serializable]
    public class BackendAddressBlockedException : Exception
    {
        public BackendAddressBlockedException() : base ("Backend address was blocked"){}

        public BackendAddressBlockedException(string message) : base(message) {}

        public BackendAddressBlockedException(string message, Exception innerException) : base(message, innerException) {}

        protected BackendAddressBlockedException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}
