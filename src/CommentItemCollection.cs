/*
 * A list of CommentItem values with no key override, filled through IPackableCollection by
 * creating empty comments and appending them.
 */
namespace BPM.Client
{
    public class CommentItemCollection : BPMList<CommentItem>, IPackableCollection
    {
        #region IPackable 接口声明
        public virtual IPackableItem GetNewItem()
        {
            return new CommentItem();
        }

        public void InterAdd(IPackableItem value)
        {
            Add(value as CommentItem);
        }
        #endregion
    }
}
