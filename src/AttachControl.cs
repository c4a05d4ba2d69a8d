namespace BPM.Client
{
    /// <summary>
    /// A step's attachment policy; it has no content of its own yet, so it packs an empty segment.
    /// </summary>
    public class AttachControl : BPMObject
    {
    }
}
