namespace BPM.Client
{
    /// <summary>
    /// A collection of packable items of one class, packed as a count and then each item.
    /// </summary>
    public class PackableList<T> : BPMList<T>, IPackableCollection where T : IPackableItem, new()
    {
        public virtual IPackableItem GetNewItem()
        {
            return new T();
        }

        public void InterAdd(IPackableItem value)
        {
            Add((T)value);
        }
    }
}
