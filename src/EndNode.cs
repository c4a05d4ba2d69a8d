/*
 * An End flow element whose only setting is the end status type, which defaults to ProcEnd. It
 * serializes that value in one segment after the base data and reads it back from the same slot.
 */
namespace BPM.Client
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class EndNode : AutoProcessNode
    {
        public EndNode()
            : base(FlowElementType.End)
        {
        }

        private ProcessEndType _endType = ProcessEndType.ProcEnd;

        /// <summary>
        /// 流程结束时的状态类型
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ProcessEndType EndType
        {
            get
            {
                return _endType;
            }
            set
            {
                _endType = value;
            }
        }

        public override void Write(Package pkg)
        {
            base.Write(pkg);

            pkg.BeginSegment();
            // Written to the package through WriteIEnum, while JSON uses the enum's name through
            // StringEnumConverter.
            pkg.WriteIEnum(_endType);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            base.Read(pkg);

            Segment s = pkg.ReadSegment();
            s.Read(ref _endType);
        }
    }
}
