namespace Pelvotra.M1.Security
{
    /// <summary>
    /// Values of ServerComponent.CurrentStatus that the servers check: an update was asked for (3)
    /// and the server has begun to download it (5), as TMWebComm sets them for its own row.
    /// </summary>
    public enum SystemStatus
    {
        UpdatePending = 3,
        UpdateDownloading = 5,
    }
}
