using BPM.Client;

namespace BPM.Client.TaskTrace
{
    /// <summary>
    /// A link in a task's trace, by its two node names.
    /// </summary>
    public class LinkItem : Link
    {
    }

    public class LinkItemCollection : PackableList<LinkItem>
    {
    }
}
