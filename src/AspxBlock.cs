namespace BPM.Client
{
    /// <summary>
    /// A text template with &lt;%= %&gt; code, kept as written. Modified marks text set by the
    /// designer rather than a default.
    /// </summary>
    public class AspxBlock
    {
        private readonly string _aspxText;
        private readonly bool _modified;

        public AspxBlock()
            : this(string.Empty, false)
        {
        }

        public AspxBlock(string aspxText)
            : this(aspxText, false)
        {
        }

        public AspxBlock(string aspxText, bool modified)
        {
            _aspxText = aspxText;
            _modified = modified;
        }

        public string AspxText
        {
            get { return _aspxText; }
        }

        public bool Modified
        {
            get { return _modified; }
        }
    }
}
