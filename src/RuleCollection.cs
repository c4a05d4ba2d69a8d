namespace BPM.Client
{
    /// <summary>
    /// A node's routing rules. Packed as an item: a segment with the count, then each Rule.
    /// </summary>
    public class RuleCollection : BPMList<Rule>, IPackableItem
    {
        public void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(Count);
            pkg.EndSegment();
            foreach (Rule item in this)
                item.Write(pkg);
        }

        public void Read(Package pkg)
        {
            int count = 0;
            pkg.ReadSegment().Read(ref count);
            Clear();
            for (int i = 0; i < count; i++)
            {
                Rule item = new Rule();
                item.Read(pkg);
                Add(item);
            }
        }
    }
}
