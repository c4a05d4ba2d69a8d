namespace BPM.Client
{
    /// <summary>
    /// A node the server runs by itself, with no participant.
    /// </summary>
    public class AutoProcessNode : ProcessNode
    {
        public AutoProcessNode(FlowElementType eleType)
            : base(eleType)
        {
        }
    }
}
