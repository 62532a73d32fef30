namespace obrovo
{
  /// <summary>
  /// Why a connection ended, reported with the Disconnected status.
  /// </summary>
  public enum DisconnectError
  {
    None,
    /// <summary>The connected location, or its double hop proxy, has left the location list.</summary>
    LocationInMaintainance
  }
}
