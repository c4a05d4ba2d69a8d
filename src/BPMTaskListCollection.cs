/*
 * A list of BPMTaskListItem rows that implements IPackableCollection by creating empty rows and
 * appending them. GetKey asserts in debug builds and otherwise returns an empty string, so no real
 * key is available.
 */
using System.Diagnostics;


namespace BPM.Client
{
    public class BPMTaskListCollection : BPMList<BPMTaskListItem>, IPackableCollection
    {
        protected override string GetKey(BPMTaskListItem value)
        {
            Debug.Assert(false);
            return string.Empty;
        }

        #region IPackable 接口声明
        public virtual IPackableItem GetNewItem()
        {
            return new BPMTaskListItem();
        }

        public void InterAdd(IPackableItem value)
        {
            Add(value as BPMTaskListItem);
        }
        #endregion
    }
}
