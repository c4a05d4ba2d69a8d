namespace BPM.Client
{
    /// <summary>
    /// An event of a process or node, by name.
    /// </summary>
    public class Event : NamedObject
    {
    }
}
