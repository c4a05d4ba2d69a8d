/*
 * A FileTrigger flow element with a folder to monitor, a file filter, a trigger basis, an
 * archive-after-execute flag and two data sets. The scalar settings go into one segment after the
 * base data, and the two data sets follow outside it; Read must consume them in the same order.
 * For JSON, both data sets use FlowDataSetConverter with different skip options: ControlDataSet
 * drops default values and XmlDataSet drops data types.
 */
using BPM.Client.Json.Converters;

namespace BPM.Client
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class FileTriggerNode : TriggerNode
    {
        public FileTriggerNode()
            : base(FlowElementType.FileTrigger)
        {
        }

        #region 属性
        private string _monitorFolder = string.Empty;
        /// <summary>
        /// 监视文件夹
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MonitorFolder
        {
            get
            {
                return this._monitorFolder;
            }
            set
            {
                this._monitorFolder = value;
            }
        }

        /// <summary>
        /// Defaults are "*.*" for the filter, Time for the trigger basis and true for archiving;
        /// the folder starts empty rather than null.
        /// </summary>
        private string _fileFilter = "*.*";
        /// <summary>
        /// 文件过滤器
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileFilter
        {
            get
            {
                return this._fileFilter;
            }
            set
            {
                this._fileFilter = value;
            }
        }

        private FileTriggerType _triggerType = FileTriggerType.Time;
        /// <summary>
        /// 触发基准
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public FileTriggerType TriggerType
        {
            get
            {
                return this._triggerType;
            }
            set
            {
                this._triggerType = value;
            }
        }

        private bool _archiveAfterExecute = true;
        /// <summary>
        /// 文件处理完毕后，归档
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ArchiveAfterExecute
        {
            get
            {
                return this._archiveAfterExecute;
            }
            set
            {
                this._archiveAfterExecute = value;
            }
        }

        private FlowDataSet _controlDataSet = null;
        [System.Runtime.Serialization.DataMemberAttribute()]
        [Newtonsoft.Json.JsonConverter(typeof(FlowDataSetConverter), ConvertMode.Both, FlowDataSetSkipFields.DefaultValue)]
        public FlowDataSet ControlDataSet
        {
            get
            {
                // Both data sets are created on first access, so Write and Read always get an
                // instance. Setting one to null is undone on the next get.
                if (_controlDataSet == null)
                    _controlDataSet = new FlowDataSet();
                return this._controlDataSet;
            }
            set
            {
                this._controlDataSet = value;
            }
        }

        private FlowDataSet _xmlDataSet = null;
        [System.Runtime.Serialization.DataMemberAttribute()]
        [Newtonsoft.Json.JsonConverter(typeof(FlowDataSetConverter), ConvertMode.Both, FlowDataSetSkipFields.DataType)]
        public FlowDataSet XmlDataSet
        {
            get
            {
                if (_xmlDataSet == null)
                    _xmlDataSet = new FlowDataSet();
                return this._xmlDataSet;
            }
            set
            {
                this._xmlDataSet = value;
            }
        }
        #endregion 属性

        #region 读写
        public override void Write(Package pkg)
        {
            base.Write(pkg);

            pkg.BeginSegment();
            pkg.Write(_monitorFolder);
            pkg.Write(_fileFilter);
            // The order inside the segment is folder, filter, trigger type, then archive flag.
            // Read lists the same four fields in the same order, and any mismatch would assign
            // values to the wrong fields.
            pkg.WriteIEnum(_triggerType);
            pkg.Write(_archiveAfterExecute);
            pkg.EndSegment();

            // ControlDataSet precedes XmlDataSet in the stream. Swapping them here or in Read
            // would fill each set with the other's data.
            pkg.Write(ControlDataSet);
            pkg.Write(XmlDataSet);
        }

        public override void Read(Package pkg)
        {
            base.Read(pkg);

            Segment s = pkg.ReadSegment();
            s.Read(ref _monitorFolder);
            s.Read(ref _fileFilter);
            s.Read(ref _triggerType);
            s.Read(ref _archiveAfterExecute);

            pkg.Read(ControlDataSet);
            pkg.Read(XmlDataSet);
        }
        #endregion 读写
    }
}
