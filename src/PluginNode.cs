namespace BPM.Client
{
    /// <summary>
    /// An automatic node that calls a plugin.
    /// </summary>
    public class PluginNode : AutoProcessNode
    {
        public PluginNode(FlowElementType eleType)
            : base(eleType)
        {
        }
    }
}
