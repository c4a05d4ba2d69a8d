namespace BPM.Client
{
    /// <summary>
    /// A link that the system offers from a human step (to the flow's end, back to the initiator),
    /// with the permission its user gets.
    /// </summary>
    public class SystemLink : BPMObject
    {
        private SystemLinkType _linkType;
        private NodePermision _permision = NodePermision.None;

        public SystemLink()
        {
        }

        public SystemLink(SystemLinkType linkType, NodePermision permision)
        {
            _linkType = linkType;
            _permision = permision;
        }

        public SystemLinkType LinkType
        {
            get { return _linkType; }
            set { _linkType = value; }
        }

        public NodePermision Permision
        {
            get { return _permision; }
            set { _permision = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.WriteIEnum(_linkType);
            pkg.WriteLEnum(_permision);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _linkType);
            seg.Read(ref _permision);
        }
    }
}
