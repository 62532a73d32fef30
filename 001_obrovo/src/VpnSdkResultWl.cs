namespace obrovo
{
  /// <summary>
  /// The result of every ZalneVelSDK call, as the native client reads it. Besides the named codes,
  /// OnException passes socket error codes through as they are (10061 for a refused connection),
  /// and maps account statuses from 741, the SDK's error types from 701, API errors from 800 and
  /// driver results from 1000 upward.
  /// </summary>
  public enum VpnSdkResultWl
  {
    Ok = 0,
    Error = 1,
    Exception = 2,
    TaskTimeout = 3,
    OperationCanceled = 4,
    LocationNotFound = 5,
    DoubleHopNotSupported = 6,
    ConnectionError = 7,

    /// <summary>ErrorType.AuthenticationFailed (1) + 701.</summary>
    ApiAuthenticationError = 702,

    /// <summary>An API error's Error value + 800: None, then the two unknown kinds.</summary>
    NoneAPIException = 800,
    UnknownApiError = 801,
    UnknownAPIException = 802
  }
}
