namespace BPM.Client
{
    public class User : BPMObject
    {
        private string _account;
        private string _displayName;

        /// <summary>
        /// The display name, or the account when there is none.
        /// </summary>
        public string FriendlyName
        {
            get { return string.IsNullOrEmpty(_displayName) ? _account : _displayName; }
        }

        /// <summary>
        /// Fills this user from the server. An unknown account leaves the Account empty.
        /// </summary>
        public void Open(BPMConnection cn, string account)
        {
            Package pkg = new Package(PackageType.GetUser, account);
            pkg.Send(cn);
            Package.Receive(cn).Read(this);
        }

        /// <summary>
        /// Null when the server knows no such account.
        /// </summary>
        public static User TryGetUser(BPMConnection cn, string account)
        {
            Package pkg = new Package(PackageType.TryGetUser, account);
            pkg.Send(cn);
            Package rePkg = Package.Receive(cn);
            bool exists = false;
            rePkg.ReadSegment().Read(ref exists);
            if (!exists)
                return null;
            User user = new User();
            rePkg.Read(user);
            return user;
        }

        public string Account
        {
            get { return _account; }
            set { _account = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_account);
            pkg.Write(_displayName);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _account);
            seg.Read(ref _displayName);
        }
    }

    public class UserCollection : PackableList<User>
    {
    }
}
