namespace BPM.Client
{
    /// <summary>
    /// A node's routing rule, by name.
    /// </summary>
    public class Rule : NamedObject
    {
    }
}
