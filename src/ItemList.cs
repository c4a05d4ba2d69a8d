namespace BPM.Client
{
    /// <summary>
    /// A list packed as an item: a segment with the count, then each item.
    /// </summary>
    public class ItemList<T> : BPMList<T>, IPackableItem where T : IPackableItem, new()
    {
        public void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(Count);
            pkg.EndSegment();
            foreach (T item in this)
                item.Write(pkg);
        }

        public void Read(Package pkg)
        {
            int count = 0;
            pkg.ReadSegment().Read(ref count);
            Clear();
            for (int i = 0; i < count; i++)
            {
                T item = new T();
                item.Read(pkg);
                Add(item);
            }
        }
    }
}
