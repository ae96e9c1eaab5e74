namespace Alderel.PTZ.Core.Data.Camera
{
    /// <summary>
    /// How an IP camera's HTTP requests carry the user's credentials.
    /// </summary>
    public enum AuthenticationType
    {
        None,
        Basic,
        Digest
    }
}
