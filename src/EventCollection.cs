namespace BPM.Client
{
    /// <summary>
    /// A process's or node's events. Packed as an item: a segment with the count, then each Event.
    /// </summary>
    public class EventCollection : ItemList<Event>
    {
    }
}
