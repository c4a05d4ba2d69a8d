/*
 * A Converge flow element with no settings of its own. Write adds an empty segment after the base
 * data and Read consumes that segment, which keeps the stream aligned.
 */
namespace BPM.Client
{
    public class ConvergeNode : AutoProcessNode
    {
        public ConvergeNode()
            : base(FlowElementType.Converge)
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
            pkg.ReadSegment();
        }
    }
}
