namespace BPM.Client
{
    /// <summary>
    /// The result of a post or a processed step: the task it created or processed.
    /// </summary>
    public class PostResult : BPMObject
    {
        private int _taskID;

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
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _taskID);
        }
    }
}
