/*
 * Keeps a process's nodes of mixed concrete classes and packs them so each comes back as its own
 * class. Write emits a count segment, then for each node a segment holding its FlowElementType as
 * an int, followed by the node's own segments. Read consumes the same sequence, passing each type
 * to CreateNode and letting the new node read itself before adding it. A node that writes or reads
 * a different number of segments than the other side shifts every later one.
 */
using System;

namespace BPM.Client
{
    /// <summary>
    /// The nodes of a process, of many classes. Each node goes as a segment with its
    /// FlowElementType, then the node; reading creates the class for that type.
    /// </summary>
    public class NodeCollection : BPMList<ProcessNode>, IPackableItem
    {
        /// <summary>
        /// The list keys each node by its Name.
        /// </summary>
        protected override string GetKey(ProcessNode value)
        {
            return value.Name;
        }

        public void Write(Package pkg)
        {
            // The count goes in its own segment so Read learns how many type-and-node pairs
            // follow.
            pkg.BeginSegment();
            pkg.Write(Count);
            pkg.EndSegment();
            foreach (ProcessNode node in this)
            {
                pkg.BeginSegment();
                // Written as an int with WriteIEnum, matching ReadIEnum in Read.
                pkg.WriteIEnum(node.FlowElementType);
                pkg.EndSegment();
                node.Write(pkg);
            }
        }

        public void Read(Package pkg)
        {
            int count = 0;
            pkg.ReadSegment().Read(ref count);
            // Clearing after the count is read replaces any nodes already held rather than
            // appending to them.
            Clear();
            for (int i = 0; i < count; i++)
            {
                // StartNode is the fallback: if the package runs out of segments, ReadSegment
                // gives an empty one, ReadIEnum leaves this value, and a StartNode is built.
                FlowElementType type = FlowElementType.StartNode;
                pkg.ReadSegment().ReadIEnum(ref type);
                ProcessNode node = CreateNode(type);
                node.Read(pkg);
                Add(node);
            }
        }

        /// <summary>
        /// Maps each type to its concrete node class. A type with no case here throws
        /// ArgumentException, so a new node class needs a case here before Read can rebuild it.
        /// </summary>
        private static ProcessNode CreateNode(FlowElementType type)
        {
            switch (type)
            {
                case FlowElementType.StartNode: return new StartNode();
                case FlowElementType.Activity: return new ActivityNode();
                case FlowElementType.End: return new EndNode();
                case FlowElementType.Condition: return new ConditionNode();
                case FlowElementType.Converge: return new ConvergeNode();
                case FlowElementType.Diverge: return new DivergeNode();
                case FlowElementType.JoinNode: return new JoinNode();
                case FlowElementType.NotifyNode: return new NotifyNode();
                case FlowElementType.Snapshot: return new SnapshotNode();
                case FlowElementType.Split: return new SplitNode();
                case FlowElementType.SQLPlugin: return new SQLPluginNode();
                case FlowElementType.DLLPlugin: return new DllPluginNode();
                case FlowElementType.DotNetPluginNode: return new DotNetPluginNode();
                case FlowElementType.WinDLLPluginNode: return new WinDLLPluginNode();
                case FlowElementType.CallInterfaceNode: return new CallInterfaceNode();
                case FlowElementType.DBAdapter: return new DBAdapterNode();
                case FlowElementType.FileAdapter: return new FileAdapterNode();
                case FlowElementType.OutNode: return new OutNode();
                case FlowElementType.XMLAdapterNode: return new XMLAdapterNode();
                case FlowElementType.DBTrigger: return new DBTriggerNode();
                case FlowElementType.FileTrigger: return new FileTriggerNode();
                case FlowElementType.InPoint: return new InNode();
                case FlowElementType.Interface: return new InterfaceNode();
                case FlowElementType.TimeTriggerNode: return new TimeTriggerNode();
            }
            throw new ArgumentException("No node class for " + type + ".");
        }
    }
}
