/*
 * Holds a member's full name, user account and display name, and moves them through a package as
 * one three-string segment, which Write and Read handle in the same order. The same three
 * properties are marked DataMember for data-contract serialization. FromFullName does no lookup of
 * its own and passes the connection and name on to Member.FromFullName.
 */
namespace BPM.Client
{
    /// <summary>
    /// A member of an OU: its full name (the OU's full name, "/" and the account), the user's
    /// account and display name.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class _Member : BPMObject
    {
        private string _fullName;
        /// <summary>
        /// Protected, unlike the other two fields, so subclasses can set the account without going
        /// through the property.
        /// </summary>
        protected string _userAccount;
        private string _userDisplayName;

        [System.Runtime.Serialization.DataMember]
        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public string UserAccount
        {
            get { return _userAccount; }
            set { _userAccount = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public string UserDisplayName
        {
            get { return _userDisplayName; }
            set { _userDisplayName = value; }
        }

        /// <summary>
        /// The object comes from Member.FromFullName; this method only types it as _Member.
        /// </summary>
        public static _Member FromFullName(BPMConnection cn, string memberFullName)
        {
            return Member.FromFullName(cn, memberFullName);
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_fullName);
            pkg.Write(_userAccount);
            pkg.Write(_userDisplayName);
            pkg.EndSegment();
        }

        /// <summary>
        /// The three strings come back in Write's order: full name, account, then display name.
        /// </summary>
        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _fullName);
            seg.Read(ref _userAccount);
            seg.Read(ref _userDisplayName);
        }
    }
}
