namespace BPM.Client
{
    /// <summary>
    /// A process's or node's events. Packed as an item: a segment with the count, then each Event.
    /// </summary>
    public class EventCollection : BPMList<Event>, IPackableItem
    {
        public void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(Count);
            pkg.EndSegment();
            foreach (Event item in this)
                item.Write(pkg);
        }

        public void Read(Package pkg)
        {
            int count = 0;
            pkg.ReadSegment().Read(ref count);
            Clear();
            for (int i = 0; i < count; i++)
            {
                Event item = new Event();
                item.Read(pkg);
                Add(item);
            }
        }
    }
}
