/*
 * Base for the flow elements shown here. It fixes the element type when constructed and exposes
 * the runtime class name.
 */
namespace BPM.Client
{
    /// <summary>
    /// 元素类型
    /// 创建时要给出类型
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class FlowElement : BPMObject
    {
        private FlowElementType _flowElementType;

        protected FlowElement(FlowElementType flowElementType)
        {
            _flowElementType = flowElementType;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ElementTypeName
        {
            get
            {
                // Uses the runtime type, so an ActivityNode reports "ActivityNode" even when
                // accessed through a FlowElement reference.
                return this.GetType().Name;
            }
        }

        public FlowElementType FlowElementType
        {
            get
            {
                return _flowElementType;
            }
        }

        /// <summary>
        /// Writes and reads nothing, so a subclass's stream starts with whatever its intermediate
        /// base types add.
        /// </summary>
        public override void Write(Package pkg)
        {
        }

        public override void Read(Package pkg)
        {
        }
    }
}
