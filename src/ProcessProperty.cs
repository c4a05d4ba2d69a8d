namespace BPM.Client
{
    /// <summary>
    /// A process's properties; it has no content of its own yet, so it packs an empty segment.
    /// </summary>
    public class ProcessProperty : BPMObject
    {
    }
}
