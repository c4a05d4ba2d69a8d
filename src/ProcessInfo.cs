/*
 * Packs a step's node permission flags and its step-processing permission into one segment, the
 * flags as a long and the other as an int.
 */
namespace BPM.Client
{
    /// <summary>
    /// What a step's node allows and how the step may be processed.
    /// </summary>
    public class ProcessInfo : BPMObject
    {
        /// <summary>
        /// Starts with no node rights; Read overwrites it only when the segment holds a value.
        /// </summary>
        private NodePermision _nodePermision = NodePermision.None;
        private StepProcessPermision _stepProcessPermision;

        public NodePermision NodePermision
        {
            get { return _nodePermision; }
            set { _nodePermision = value; }
        }

        public StepProcessPermision StepProcessPermision
        {
            get { return _stepProcessPermision; }
            set { _stepProcessPermision = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            // NodePermision is long-backed, so it is written at full width.
            pkg.WriteLEnum(_nodePermision);
            pkg.WriteIEnum(_stepProcessPermision);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            // Read<T> accepts either enum width; the two reads follow Write's order.
            seg.Read(ref _nodePermision);
            seg.Read(ref _stepProcessPermision);
        }
    }
}
