/*
 * Contract for turning a raw token string into an AccessToken.
 */
using System.Text.Json;

namespace NorroFen.SudoVpnProviderExe {
    public interface IAccessTokenParser
    {
        AccessToken ParseToken(string token);
    }
}
