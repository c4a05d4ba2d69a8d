namespace BPM.Client
{
    /// <summary>
    /// How a step picks among its participants; it has no content of its own yet, so it packs an empty segment.
    /// </summary>
    public class ParticipantPolicy : BPMObject
    {
    }
}
