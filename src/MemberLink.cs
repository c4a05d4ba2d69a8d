namespace BPM.Client
{
    /// <summary>
    /// Another member that a member is linked to, by that member's full name.
    /// </summary>
    public class MemberLink : BPMObject
    {
        private string _memberFullName;

        public string MemberFullName
        {
            get { return _memberFullName; }
            set { _memberFullName = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_memberFullName);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _memberFullName);
        }
    }
}
