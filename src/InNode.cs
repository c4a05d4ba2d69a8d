/*
 * Represents an in-point flow element: a TriggerNode built with FlowElementType.InPoint that
 * carries an interface name and two FlowDataSet objects, step data and in data. Read and Write
 * serialize these after the base node's own data, and must keep the same order so a written node
 * reads back intact. Both data-set getters create an empty set when the field is null, so they
 * never return null; assigning null just yields a fresh empty set on the next access.
 */
using System.Security;
using System.Runtime.CompilerServices;

using BPMClient = BPM.Client;

namespace BPM.Client 
{
    public class InNode : TriggerNode
    {
        #region 构造函数
        public InNode() : base(FlowElementType.InPoint)
        {
        }
        #endregion
        private FlowDataSet _inDataSet;
        private FlowDataSet _stepDataSet;
        private string _interfaceName;

        #region 方法
        /// <summary>
        /// 从流中读入当前对象
        /// </summary>
        /// <param name="pkg">接收读入数据的包裹对象</param>
        public override void Read(Package pkg)
        {
            // Base data comes first, matching Write, so the stream stays aligned for the fields
            // that follow.
            base.Read(pkg);
            pkg.ReadSegment().Read(ref this._interfaceName);
            // Reading through the properties fills the lazily created sets; step data precedes in
            // data, as in Write.
            pkg.Read(this.StepDataSet);
            pkg.Read(this.InDataSet);
        }
        /// <summary>
        /// 把当前对象写入一个流
        /// </summary>
        /// <param name="pkg">要存储当前对象的流</param>
        public override void Write(Package pkg)
        {
            base.Write(pkg);

            // The interface name is wrapped in its own segment because Read fetches it with
            // ReadSegment; the data sets are written outside any segment.
            pkg.BeginSegment();
            pkg.Write(this._interfaceName);
            pkg.EndSegment();

            pkg.Write(this.StepDataSet);
            pkg.Write(this.InDataSet);
        }

        #endregion
        #region 属性
        /// <summary>
        /// 指明当前环节的输出变量所对应的数据
        /// </summary>
        public FlowDataSet InDataSet
        {
            get
            {
                if (this._inDataSet == null)
                {
                    this._inDataSet = new FlowDataSet();
                }
                return this._inDataSet;
            }
            set
            {
                this._inDataSet = value;
            }
        }
        /// <summary>
        /// 获取流程的接口名称。该属性用于指明执行启动流程模型动作调用的启动流程模型接口功能，
        /// 以实现自动启动子流程功能。
        /// </summary>
        public string InterfaceName
        {
            get
            {
                return this._interfaceName;
            }
            set
            {
                this._interfaceName = value;
            }
        }
        /// <summary>
        /// 指明当前环节执行的数据的内容
        /// </summary>
        public FlowDataSet StepDataSet
        {
            get
            {
                if (this._stepDataSet == null)
                {
                    this._stepDataSet = new FlowDataSet();
                }
                return this._stepDataSet;
            }
            set
            {
                this._stepDataSet = value;
            }
        }
        #endregion
    }
}
