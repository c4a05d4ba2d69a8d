/*
 * A DBTrigger flow element carrying a test (field name, operator, comparison value), a trigger
 * expression and three table or data-set objects. Write puts the base data first, then one segment
 * with the four strings, then View, DataSet and InitCreateRecordSet outside the segment. Read
 * consumes them in exactly that order. Unlike most of the other nodes, this class and its
 * properties carry no data-contract attributes.
 */
namespace BPM.Client
{
    public class DBTriggerNode : TriggerNode
    {
        public DBTriggerNode()
            : base(FlowElementType.DBTrigger)
        {
        }

        protected FlowDataTable _view = null;
        /// <summary>
        /// 视图
        /// </summary>
        public FlowDataTable View
        {
            get
            {
                // View, DataSet and InitCreateRecordSet are created on first access, so they are
                // never null when Write or Read hands them to the package. Setting one to null
                // only resets it to empty on the next get.
                if (_view == null)
                    _view = new FlowDataTable();

                return _view;
            }
            set { _view = value; }
        }

        protected string _fieldName = string.Empty;
        /// <summary>
        /// 测试字段
        /// </summary>
        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        /// <summary>
        /// The operator defaults to "=", and the other string fields start empty rather than null.
        /// </summary>
        protected string _op = "=";
        /// <summary>
        /// 操作符
        /// </summary>
        public string OP
        {
            get { return _op; }
            set { _op = value; }
        }

        protected string _value = string.Empty;
        /// <summary>
        /// 比较值
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// 触发条件
        /// </summary>
        protected string _express = string.Empty;
        public string Express
        {
            get { return _express; }
            set { _express = value; }
        }

        /// <summary>
        /// 数据集
        /// </summary>
        protected FlowDataSet _dataSet = null;
        public FlowDataSet DataSet
        {
            get
            {
                if(_dataSet == null)
                    _dataSet = new FlowDataSet();

                return _dataSet;
            }
            set { _dataSet = value; }
        }

        /// <summary>
        /// 需要初始化数据的表
        /// </summary>
        protected FlowDataSet _initCreateRecordSet = null;
        public FlowDataSet InitCreateRecordSet
        {
            get
            {
                if (_initCreateRecordSet == null)
                    _initCreateRecordSet = new FlowDataSet();

                return _initCreateRecordSet;
            }
            set { _initCreateRecordSet = value; }
        }

        public override void Write(Package pkg)
        {
            base.Write(pkg);

            pkg.BeginSegment();
            pkg.Write(_fieldName);
            pkg.Write(_op);
            pkg.Write(_value);
            pkg.Write(_express);
            pkg.EndSegment();

            pkg.Write(View);
            pkg.Write(DataSet);
            pkg.Write(InitCreateRecordSet);
        }

        public override void Read(Package pkg)
        {
            base.Read(pkg);

            Segment s = pkg.ReadSegment();
            s.Read(ref _fieldName);
            s.Read(ref _op);
            s.Read(ref _value);
            s.Read(ref _express);

            // The objects outside the segment are read from pkg into the instances that the lazy
            // getters return, in the same order Write used.
            pkg.Read(View);
            pkg.Read(DataSet);
            pkg.Read(InitCreateRecordSet);
        }
    }
}
