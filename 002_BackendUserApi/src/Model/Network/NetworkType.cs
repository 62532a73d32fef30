/*
 * Kinds of network a rule targets; All is the default rule's type.
 */
namespace Backend.UserApi.Model.Network
{
    public enum NetworkType
    {
        All,
        Wifi,
        Lan,
        WWan
    }
}
