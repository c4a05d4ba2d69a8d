namespace BPM.Client
{
    /// <summary>
    /// A step's timeout rule; it has no content of its own yet, so it packs an empty segment.
    /// </summary>
    public class TimeoutRule : BPMObject
    {
    }
}
