/*
 * A list of BPMDraft items that implements IPackableCollection by creating empty drafts and
 * appending them. GetKey asserts in debug builds and otherwise returns an empty key.
 */
using System.Diagnostics;

namespace BPM.Client
{
    public class BPMDraftCollection : BPMList<BPMDraft>, IPackableCollection
    {
        protected override string GetKey(BPMDraft value)
        {
            Debug.Assert(false); // 此函数不应该被调用
            return string.Empty;
        }

        public virtual IPackableItem GetNewItem()
        {
            return new BPMDraft();
        }

        public void InterAdd(IPackableItem value)
        {
            Add(value as BPMDraft);
        }
    }
}
