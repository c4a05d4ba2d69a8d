namespace BPM.Client
{
    /// <summary>
    /// An entry of a task list, by its task's TaskID.
    /// </summary>
    public class _BPMTaskListItem : BPMObject
    {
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
