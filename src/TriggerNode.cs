namespace BPM.Client
{
    /// <summary>
    /// An automatic node that starts a process on an outside event.
    /// </summary>
    public class TriggerNode : AutoProcessNode
    {
        public TriggerNode(FlowElementType eleType)
            : base(eleType)
        {
        }
    }
}
