namespace BPM.Client
{
    /// <summary>
    /// A list of names. Inside an open segment it is one string-list value; written as an item it
    /// is a segment of its own holding that value.
    /// </summary>
    public class BPMObjectNameCollection : BPMList<string>, IPackableItem
    {
        /// <summary>
        /// The names joined with commas, as URACE.ToString prints its permission lists.
        /// </summary>
        public override string ToString()
        {
            return string.Join(",", ToArray());
        }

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
