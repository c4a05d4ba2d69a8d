/*
 * Describes one step of a task: its StepID, its node's name, and a full name and account for each
 * of four people tied to the step, namely the owner, the agent, the recipient and the member who
 * handled it. Write packs all ten values into a single segment and Read takes them back in the
 * same sequence. The properties only store and return their values; nothing here checks that a
 * full name matches its account, or that any value is set.
 */
namespace BPM.Client
{
    /// <summary>
    /// A step of a task: its StepID, its node's name, and the full name and account of its owner,
    /// its agent, its recipient and the member who handled it.
    /// </summary>
    public class _BPMProcStep : BPMObject
    {
        /// <summary>
        /// StepID stays -1 until it is set or read from a package.
        /// </summary>
        private int _stepID = -1;
        private string _nodeName;
        private string _ownerFullName;
        private string _ownerAccount;
        private string _agentFullName;
        private string _agentAccount;
        private string _recipientFullName;
        private string _recipientAccount;
        private string _handlerFullName;
        private string _handlerAccount;

        public int StepID
        {
            get { return _stepID; }
            set { _stepID = value; }
        }

        public string NodeName
        {
            get { return _nodeName; }
            set { _nodeName = value; }
        }

        public string OwnerFullName
        {
            get { return _ownerFullName; }
            set { _ownerFullName = value; }
        }

        public string OwnerAccount
        {
            get { return _ownerAccount; }
            set { _ownerAccount = value; }
        }

        public string AgentFullName
        {
            get { return _agentFullName; }
            set { _agentFullName = value; }
        }

        public string AgentAccount
        {
            get { return _agentAccount; }
            set { _agentAccount = value; }
        }

        public string RecipientFullName
        {
            get { return _recipientFullName; }
            set { _recipientFullName = value; }
        }

        public string RecipientAccount
        {
            get { return _recipientAccount; }
            set { _recipientAccount = value; }
        }

        public string HandlerFullName
        {
            get { return _handlerFullName; }
            set { _handlerFullName = value; }
        }

        public string HandlerAccount
        {
            get { return _handlerAccount; }
            set { _handlerAccount = value; }
        }

        /// <summary>
        /// Ten values go into one segment: StepID, node name, and then full name and account for
        /// the owner, agent, recipient and handler in turn. Read takes them back in this sequence,
        /// so a new field has to be added at the same place in both methods.
        /// </summary>
        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_stepID);
            pkg.Write(_nodeName);
            pkg.Write(_ownerFullName);
            pkg.Write(_ownerAccount);
            pkg.Write(_agentFullName);
            pkg.Write(_agentAccount);
            pkg.Write(_recipientFullName);
            pkg.Write(_recipientAccount);
            pkg.Write(_handlerFullName);
            pkg.Write(_handlerAccount);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _stepID);
            seg.Read(ref _nodeName);
            seg.Read(ref _ownerFullName);
            seg.Read(ref _ownerAccount);
            seg.Read(ref _agentFullName);
            seg.Read(ref _agentAccount);
            seg.Read(ref _recipientFullName);
            seg.Read(ref _recipientAccount);
            seg.Read(ref _handlerFullName);
            seg.Read(ref _handlerAccount);
        }
    }
}
