/*
 * A draft task known by its Guid and name; Write packs both into one segment and Read restores
 * them, so the two methods must agree on the field order.
 */
namespace BPM.Client
{
    /// <summary>
    /// A draft task, by its Guid and name.
    /// </summary>
    public class _BPMDraft : BPMObject
    {
        private System.Guid _draftGuid;
        private string _name;

        public System.Guid DraftGuid
        {
            get { return _draftGuid; }
            set { _draftGuid = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_draftGuid);
            pkg.Write(_name);
            pkg.EndSegment();
        }

        /// <summary>
        /// The fields come back in Write's order: the Guid first, then the name.
        /// </summary>
        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _draftGuid);
            seg.Read(ref _name);
        }
    }
}
