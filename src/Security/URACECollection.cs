/*
 * Ordered list of URACE entries that Package readers can fill: GetNewItem supplies an empty entry
 * to read into, and InterAdd appends it.
 */
using System.Diagnostics;

namespace BPM.Client.Security
{
    /// <summary>
    /// 资源访问控制表
    /// </summary>
    public class URACECollection : BPMList<URACE>,IPackableCollection
    {
        /// <summary>
        /// 覆盖函数  按键排序顺序
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override string GetKey(URACE value)
        {
            Debug.Assert(false);
            return string.Empty;
        }
        #region COL

        public virtual IPackableItem GetNewItem()
        {
            return new URACE();
        }

        public void InterAdd(IPackableItem value)
        {
            // The as cast turns any item that is not a URACE into null before it is added.
            this.Add(value as URACE);
        }
        #endregion
    }
}
