/*
 * Holds a condition element's expression and its readable meaning, and serializes both in one
 * segment after the base type's data.
 */
namespace BPM.Client
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ConditionNode : AutoProcessNode
    {
        public ConditionNode()
            : base(FlowElementType.Condition)
        {
        }

        private string _expressMean = null;
        private CodeBlock _express = null;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ExpressMean
        {
            get { return _expressMean; }
            set { _expressMean = value; }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Express
        {
            get
            {
                // The expression is stored as a CodeBlock. The getter returns null until a value
                // is set, and every set wraps the text in a new CodeBlock.
                if (_express == null)
                    return null;
                return _express.CodeText;
            }
            set
            {
                _express = new CodeBlock(value, true);
            }
        }

        public override void Write(Package pkg)
        {
            base.Write(pkg);

            // Read pulls _express first and then _expressMean, so this order must match.
            pkg.BeginSegment();
            pkg.Write(_express);
            pkg.Write(_expressMean);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            base.Read(pkg);

            Segment s = pkg.ReadSegment();
            s.Read(ref _express);
            s.Read(ref _expressMean);
        }
    }
}
