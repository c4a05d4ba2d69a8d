/*
 * Adds nothing to _BPMTaskListItem. It serves as the concrete row type that BPMTaskListCollection
 * creates.
 */
namespace BPM.Client
{
    public class BPMTaskListItem : _BPMTaskListItem
    {
    }
}
