namespace BPM.Client
{
    public class DivergeNode : AutoProcessNode
    {
        public DivergeNode()
            : base(FlowElementType.Diverge)
        {
        }

        public override void Write(Package pkg)
        {
            base.Write(pkg);

            pkg.BeginSegment();
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            base.Read(pkg);

            // The segment carries nothing, but it must be consumed to keep the stream aligned with
            // Write.
            pkg.ReadSegment();
        }
    }
}
