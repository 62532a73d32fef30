using VpnSDK.Enums;

namespace obrovo
{
  /// <summary>
  /// Implemented by the native client, which ZalneVelSDK calls back with each connection status
  /// change.
  /// </summary>
  public interface ISdkEventsToCpp
  {
    void OnVpnConnectionStatusChanged(ConnectionStatus previous, ConnectionStatus current, DisconnectError disconnectError, string message);
  }
}
