namespace BPM.Client
{
    /// <summary>
    /// When a time trigger fires; it has no content of its own yet, so it packs an empty segment.
    /// </summary>
    public class Frequency : BPMObject
    {
    }
}
