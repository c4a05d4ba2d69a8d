/*
 * An Interface flow element with a name and two data sets. Write emits the base data, then a
 * segment holding only the interface name, then ControlDataSet and InterfaceDataSet outside it;
 * Read follows the same order. The two data sets get different JSON skip options: default values
 * are dropped for the control set and data types for the interface set.
 */
using BPM.Client.Json.Converters;

namespace BPM.Client
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class InterfaceNode : TriggerNode
    {
        public InterfaceNode()
            : base(FlowElementType.Interface)
        {
        }

        private string _interfaceName;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InterfaceName
        {
            get
            {
                return _interfaceName;
            }
            set
            {
                _interfaceName = value;
            }
        }

        private FlowDataSet _controlDataSet;
        [System.Runtime.Serialization.DataMemberAttribute()]
        [Newtonsoft.Json.JsonConverter(typeof(FlowDataSetConverter), ConvertMode.Both, FlowDataSetSkipFields.DefaultValue)]
        public FlowDataSet ControlDataSet
        {
            get
            {
                // Lazy creation keeps both data sets non-null for Write and Read. _interfaceName
                // has no default and stays null until it is set or read.
                if (_controlDataSet == null)
                    _controlDataSet = new FlowDataSet();
                return _controlDataSet;
            }
            set
            {
                _controlDataSet = value;
            }
        }

        private FlowDataSet _interfaceDataSet;
        [System.Runtime.Serialization.DataMemberAttribute()]
        [Newtonsoft.Json.JsonConverter(typeof(FlowDataSetConverter), ConvertMode.Both, FlowDataSetSkipFields.DataType)]
        public FlowDataSet InterfaceDataSet
        {
            get
            {
                if (_interfaceDataSet == null)
                    _interfaceDataSet = new FlowDataSet();
                return _interfaceDataSet;
            }
            set
            {
                _interfaceDataSet = value;
            }
        }

        #region 读写

        public override void Write(Package pkg)
        {
            base.Write(pkg);

            pkg.BeginSegment();
            pkg.Write(_interfaceName);
            pkg.EndSegment();

            pkg.Write(ControlDataSet);
            pkg.Write(InterfaceDataSet);
        }

        public override void Read(Package pkg)
        {
            base.Read(pkg);

            Segment s = pkg.ReadSegment();
            s.Read(ref _interfaceName);

            // Both sets are read from pkg after the segment, into the instances returned by the
            // getters, in the same order Write used.
            pkg.Read(ControlDataSet);
            pkg.Read(InterfaceDataSet);
        }

        #endregion 读写
    }
}
