namespace BPM.Client
{
    /// <summary>
    /// A process's mobile form setting; it has no content of its own yet, so it packs an empty segment.
    /// </summary>
    public class MobileFormSetting : BPMObject
    {
    }
}
