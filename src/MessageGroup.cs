namespace BPM.Client
{
    /// <summary>
    /// A process's message group, by name.
    /// </summary>
    public class MessageGroup : NamedObject
    {
    }

    public class MessageGroupCollection : PackableList<MessageGroup>
    {
    }
}
