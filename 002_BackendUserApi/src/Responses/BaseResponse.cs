/*
 * Holds the fields shared by every reply derived from BaseResponse. The serializer fills Error and
 * RawResult from "error" and "result". ResponseParser then sets Result and calls SetError when the
 * reply failed. IsSuccess becomes true only in OnDeserializing and false only in SetError.
 */
using System;
using System.Runtime.Serialization;
using Backend.UserApi.Model.Enums;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public abstract class BaseResponse
    {
        /// <summary>
        /// Only OnDeserializing sets this to true. An instance made through a constructor therefore
        /// starts with false.
        /// </summary>
        public bool IsSuccess { get; private set; }

        [DataMember(Name = "error")]
        public string Error { get; private set; }

        [DataMember(Name = "result")]
        public string RawResult { get; internal set; }

        public ResponseResult Result { get; internal set; }

        public Exception Exception { get; internal set; }

        internal BaseResponse SetError(string errorMessage = null)
        {
            IsSuccess = false;
            Error = errorMessage;

            return this;
        }

        internal BaseResponse SetResult(string rawResult, ResponseResult responseResult)
        {
            RawResult = rawResult;
            Result = responseResult;

            return this;
        }

        [OnDeserializing]
        internal void OnDeserializing(StreamingContext ctx)
        {
            IsSuccess = true;
        }
    }
}
