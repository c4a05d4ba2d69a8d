namespace BPM.Client
{
    /// <summary>
    /// An automatic node that hands task data to an outside store.
    /// </summary>
    public class AdapterNode : AutoProcessNode
    {
        public AdapterNode(FlowElementType eleType)
            : base(eleType)
        {
        }
    }
}
