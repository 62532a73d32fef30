namespace Backend.UserApi.Model.Enums
{
    /// <summary>
    /// The backend's result codes; None stands for a missing or unknown one.
    /// </summary>
    public enum ResponseResult
    {
        None,
        Ok,
        NotAuthorized,
        Invalid
    }
}
