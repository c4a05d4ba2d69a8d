namespace BPM.Client
{
    /// <summary>
    /// Public leaves nodes and links out of a process; DownloadData carries older extra data; Error is a refused request's reply.
    /// </summary>
    public enum PackageFlag
    {
        None,
        Public,
        DownloadData,
        Error
    }
}
