namespace BPM.Client
{
    /// <summary>
    /// What a process needs before a post; it has no content of its own yet, so it packs an empty segment.
    /// </summary>
    public class PostInfo : BPMObject
    {
    }
}
