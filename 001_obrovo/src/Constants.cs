namespace obrovo
{
  /// <summary>
  /// How long ZalneVelSDK waits for the SDK's tasks, in milliseconds.
  /// </summary>
  public static class Constants
  {
    public const int WaitTimeMs = 30000;
    public const int WaitTimeConnectMs = 60000;
  }
}
