namespace BPM.Client
{
    /// <summary>
    /// Base of the packable objects. An object with no content of its own packs an empty segment.
    /// </summary>
    public class BPMObject : IPackableItem
    {
        public BPMObject()
        {
        }

        public virtual void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.EndSegment();
        }

        public virtual void Read(Package pkg)
        {
            pkg.ReadSegment();
        }
    }
}
