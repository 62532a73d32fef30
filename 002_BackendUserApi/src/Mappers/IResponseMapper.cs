namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// Turns the text of a backend reply into its response object.
    /// </summary>
    internal interface IResponseMapper<out T>
    {
        T FromResponse(string response);
    }
}
