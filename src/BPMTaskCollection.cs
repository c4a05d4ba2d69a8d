/*
 * A list of BPMTask items that implements IPackableCollection by creating empty tasks and
 * appending them. GetKey asserts in debug builds and otherwise returns an empty key.
 */
using System.Diagnostics;

namespace BPM.Client
{
    public class BPMTaskCollection : BPMList<BPMTask>, IPackableCollection
    {
        protected override string GetKey(BPMTask value)
        {
            Debug.Assert(false);
            return string.Empty;
        }

        public virtual IPackableItem GetNewItem()
        {
            return new BPMTask();
        }

        public void InterAdd(IPackableItem value)
        {
            Add(value as BPMTask);
        }
    }
}
