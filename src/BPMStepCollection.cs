/*
 * A list of BPMProcStep items keyed by NodeName for the BPMList base, with a lookup by step ID and
 * the IPackableCollection members that create empty steps and append them.
 */
namespace BPM.Client
{
    public class BPMStepCollection : BPMList<BPMProcStep>, IPackableCollection
    {
        protected override string GetKey(BPMProcStep value)
        {
            return value.NodeName;
        }

        /// <summary>
        /// 尝试从集合中获取一个 BPMProcStep 项
        /// </summary>
        /// <param name="stepid"></param>
        /// <returns></returns>
        public virtual BPMProcStep TryGetItem(int stepid)
        {
            // Scans in list order. The first step with a matching StepID wins, and null means no
            // step matched, not an error.
            foreach (BPMProcStep item in this)
            {
                if (item.StepID == stepid) return item;
            }
            return null;
        }

        #region IPackable 接口实现
        public virtual IPackableItem GetNewItem()
        {
            return new BPMProcStep();
        }

        public void InterAdd(IPackableItem value)
        {
            Add(value as BPMProcStep);
        }
        #endregion
    }
}
