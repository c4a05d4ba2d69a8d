namespace BPM.Client
{
    /// <summary>
    /// A server an adapter node sends to, by name.
    /// </summary>
    public class BPMOutServer : NamedObject
    {
    }

    public class BPMOutServerCollection : PackableList<BPMOutServer>
    {
    }
}
