/*
 * A task known only by its TaskID, which Write packs as a one-value segment and Read takes back.
 */
namespace BPM.Client
{
    /// <summary>
    /// A task, by its TaskID.
    /// </summary>
    public class _BPMTask : BPMObject
    {
        /// <summary>
        /// TaskID stays -1 until it is set or read.
        /// </summary>
        private int _taskID = -1;

        public int TaskID
        {
            get { return _taskID; }
            set { _taskID = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_taskID);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            pkg.ReadSegment().Read(ref _taskID);
        }
    }
}
