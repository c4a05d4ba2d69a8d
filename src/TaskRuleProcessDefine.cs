/*
 * Names the process a task rule applies to, and moves that single name through a package as a
 * one-string segment written by Write and read back by Read.
 */
namespace BPM.Client
{
    /// <summary>
    /// The process a task rule applies to, by name.
    /// </summary>
    public class TaskRuleProcessDefine : BPMObject
    {
        private string _processName;

        public string ProcessName
        {
            get { return _processName; }
            set { _processName = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_processName);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _processName);
        }

        /// <summary>
        /// A null name prints as an empty string, so text built from this object never holds null.
        /// </summary>
        public override string ToString()
        {
            if (_processName == null)
                return string.Empty;
            return _processName;
        }
    }
}
