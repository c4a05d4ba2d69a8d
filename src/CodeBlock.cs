namespace BPM.Client
{
    /// <summary>
    /// A code expression, kept as written. Modified marks text set by the designer rather than a
    /// default.
    /// </summary>
    public class CodeBlock
    {
        private readonly string _codeText;
        private readonly bool _modified;

        public CodeBlock()
            : this(string.Empty, false)
        {
        }

        public CodeBlock(string codeText, bool modified)
        {
            _codeText = codeText;
            _modified = modified;
        }

        public string CodeText
        {
            get { return _codeText; }
        }

        public bool Modified
        {
            get { return _modified; }
        }
    }
}
