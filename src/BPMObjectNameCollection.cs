namespace BPM.Client
{
    /// <summary>
    /// A list of names. Inside an open segment it is one string-list value; written as an item it
    /// is a segment of its own holding that value.
    /// </summary>
    public class BPMObjectNameCollection : BPMList<string>, IPackableItem
    {
        public void Write(Package pkg)
        {
            pkg.Write(this);
        }

        public void Read(Package pkg)
        {
            BPMObjectNameCollection names = null;
            pkg.ReadSegment().Read(ref names);
            Clear();
            if (names != null)
                AddRange(names);
        }
    }
}
