namespace BPM.Client
{
    /// <summary>
    /// An entry of a task list, by its task's TaskID.
    /// </summary>
    public class _BPMTaskListItem : _BPMTask
    {
    }
}
