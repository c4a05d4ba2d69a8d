namespace BPM.Client
{
    /// <summary>
    /// A node's routing rules. Packed as an item: a segment with the count, then each Rule.
    /// </summary>
    public class RuleCollection : ItemList<Rule>
    {
    }
}
