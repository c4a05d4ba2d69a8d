/*
 * Describes who receives a step. Write packs the participant type, how it is specified, the first
 * parameter, the display text and the code block into one segment, and Read restores them in the
 * same sequence. The DataContract attributes mark four of the five values for data-contract
 * serialization; the code block is a protected field without a DataMember property, so that
 * serializer leaves it out unless a subclass adds one.
 */
namespace BPM.Client
{
    /// <summary>
    /// Who receives a step: its type, how it is specified, its first parameter (a flow variable's
    /// value, such as an account), the text shown for it and its code.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class _Participant : BPMObject
    {
        /// <summary>
        /// A new participant starts with the type Uknown, specified by a flow variable, until it is
        /// set or read.
        /// </summary>
        private BPM.ParticipantType _participantType = BPM.ParticipantType.Uknown;
        private BPM.ParticipantSpecifiedType _specifiedType = BPM.ParticipantSpecifiedType.FlowVar;
        private string _sParam1;
        private string _displayString;
        /// <summary>
        /// This field has no property here; it is reached only by subclasses and by Write and Read.
        /// </summary>
        protected CodeBlock _express;

        [System.Runtime.Serialization.DataMember]
        public BPM.ParticipantType ParticipantType
        {
            get { return _participantType; }
            set { _participantType = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public BPM.ParticipantSpecifiedType SpecifiedType
        {
            get { return _specifiedType; }
            set { _specifiedType = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public string SParam1
        {
            get { return _sParam1; }
            set { _sParam1 = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public string DisplayString
        {
            get { return _displayString; }
            set { _displayString = value; }
        }

        /// <summary>
        /// The sequence is two enums written with WriteIEnum, two strings, and then the code block;
        /// Read reads them back in this sequence.
        /// </summary>
        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.WriteIEnum(_participantType);
            pkg.WriteIEnum(_specifiedType);
            pkg.Write(_sParam1);
            pkg.Write(_displayString);
            pkg.Write(_express);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _participantType);
            seg.Read(ref _specifiedType);
            seg.Read(ref _sParam1);
            seg.Read(ref _displayString);
            seg.Read(ref _express);
        }
    }
}
