namespace BPM
{
    /// <summary>
    /// A collection that a package writes as a count and then each item. Reading asks it for a new
    /// item, reads the item and hands it back through InterAdd.
    /// </summary>
    public interface IPackableCollection
    {
        IPackableItem GetNewItem();
        void InterAdd(IPackableItem value);
    }
}
