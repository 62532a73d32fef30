namespace obrovo
{
  /// <summary>
  /// The OpenVPN cipher: only AES_256_CBC selects 256 bits, only AES_128_CBC_SCRAMBLE scrambles.
  /// </summary>
  public enum Cipher
  {
    AES_128_CBC,
    AES_256_CBC,
    AES_128_CBC_SCRAMBLE
  }
}
