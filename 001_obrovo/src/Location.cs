namespace obrovo
{
  /// <summary>
  /// A location as GetCountriesAvailable hands it to the native client: CityCode is the SDK
  /// location's id, which Connect takes as a location code.
  /// </summary>
  public struct Location
  {
    public string CityCode;
    public string CityName;
    public string CountryCode;
    public int Load;
  }
}
