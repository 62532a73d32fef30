namespace obrovo
{
  /// <summary>
  /// The protocol the native client asks Connect for; Automatic tries every one.
  /// </summary>
  public enum Protocol
  {
    Automatic,
    Wireguard,
    IKEv2,
    OpenVpnUdp,
    OpenVpnTcp
  }
}
