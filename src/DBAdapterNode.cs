/*
 * A DBAdapter flow element holding an update mode and an export data set. Write puts the base data
 * first, then a segment with the update mode, then the data set outside the segment; Read follows
 * the same order. For JSON, the data set uses FlowDataSetConverter with default and filter values
 * skipped, and the update mode is written by enum name.
 */
using BPM.Client.Json.Converters;

namespace BPM.Client
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class DBAdapterNode : AdapterNode
    {
        public DBAdapterNode()
            : base(FlowElementType.DBAdapter)
        {
        }

        #region 构造和基本属性
        private FlowDataSet _exportDataSet;
        private DBADUpdateType _updateType = DBADUpdateType.OnlyUpdateRecord;

        [System.Runtime.Serialization.DataMemberAttribute()]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DBADUpdateType UpdateType
        {
            get
            {
                return this._updateType;
            }
            set
            {
                this._updateType = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        [Newtonsoft.Json.JsonConverter(typeof(FlowDataSetConverter), ConvertMode.Both, FlowDataSetSkipFields.DefaultValue | FlowDataSetSkipFields.FilterValue)]
        public FlowDataSet ExportDataSet
        {
            get
            {
                // Lazy creation keeps ExportDataSet non-null, which Write and Read rely on when
                // they pass it to the package. Setting it to null is undone on the next get.
                if (_exportDataSet == null)
                    _exportDataSet = new FlowDataSet();
                return this._exportDataSet;
            }
            set
            {
                this._exportDataSet = value;
            }
        }

        #endregion

        #region 读写

        public override void Write(Package pkg)
        {
            base.Write(pkg);

            pkg.BeginSegment();
            pkg.WriteIEnum(_updateType);
            pkg.EndSegment();

            // The data set is written after EndSegment, so Read must read it from pkg rather than
            // from the segment s.
            pkg.Write(ExportDataSet);
        }

        public override void Read(Package pkg)
        {
            base.Read(pkg);

            Segment s = pkg.ReadSegment();
            s.Read(ref _updateType);

            pkg.Read(ExportDataSet);
        }

        #endregion 读写
    }
}
