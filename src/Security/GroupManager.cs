/*
 * Wraps server calls for security groups and recognises the four built-in group names. Each
 * GroupManager method builds a Package with a request type and its arguments, sends it over the
 * given BPMConnection, then receives the reply and, where there is one, reads it into a collection
 * or a value. SecurityGroup carries a group's name and SID and packs them as one segment, and
 * SecurityGroupCollection holds many of them keyed by name. SecurityGroup.IsSystemGroup calls back
 * into GroupManager.IsSystemGroupName, so the list of built-in names is kept in one place.
 */
using System.Runtime.Serialization;

namespace BPM.Client.Security
{
    public class GroupManager
    {
        /// <summary>
        /// Built-in group names, matched by IsSystemGroupName through NameCompare.EquName.
        /// </summary>
        private const string GroupNameAdministrator = "Administrators";
        private const string GroupNameEveryone = "Everyone";
        private const string GroupNameEnterpriseManagerUsers = "EnterpriseManagerUsers";
        private const string GroupNameOrganizationManagerUsers = "OrganizationManagerUsers";

        public static SecurityGroupCollection GetSecurityGroups(BPMConnection cn)
        {
            Package pkg = new Package(PackageType.GetSecurityGroups);
            pkg.Send(cn);
            Package pkgRsp = Package.Receive(cn);
            SecurityGroupCollection coll = new SecurityGroupCollection();
            pkgRsp.Read(coll);
            return coll;
        }

        /// <summary>
        /// Returns just the names, read from the reply into a BPMObjectNameCollection and handed
        /// back as an array.
        /// </summary>
        public static string[] GetSecurityGroupNames(BPMConnection cn)
        {
            Package pkg = new Package(PackageType.GetSecurityGroupNames);
            pkg.Send(cn);
            Package pkgRsp = Package.Receive(cn);
            BPMObjectNameCollection coll = new BPMObjectNameCollection();
            pkgRsp.Read(coll);
            return coll.ToArray();
        }

        /// <summary>
        /// Returns the members of one group as SIDPair entries, each a SIDType plus a SID.
        /// </summary>
        public static SIDPairCollection GetSecurityGroupSIDs(BPMConnection cn, string groupName)
        {
            Package pkg = new Package(PackageType.GetSecurityGroupSIDs, groupName);
            pkg.Send(cn);
            Package pkgRsp = Package.Receive(cn);
            SIDPairCollection coll = new SIDPairCollection();
            pkgRsp.Read(coll);
            return coll;
        }

        public static void AddSecutiryGroup(BPMConnection cn, string groupName, SIDPairCollection sids)
        {
            Package pkg = new Package(PackageType.AddSecurityGroup, groupName, sids);
            pkg.Send(cn);
            // The reply is received but not read, and the call returns once Receive has returned;
            // the update and delete calls below work the same way.
            Package.Receive(cn);
        }

        public static void UpdateSecutiryGroup(BPMConnection cn, string groupName, SIDPairCollection sids)
        {
            Package pkg = new Package(PackageType.UpdateSecurityGroup, groupName, sids);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        public static void DeleteSecurityGroup(BPMConnection cn, string groupName)
        {
            Package pkg = new Package(PackageType.DeleteSecurityGroup, groupName);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        public static string RenameSecurityGroup(BPMConnection cn, string groupName, string newName)
        {
            Package pkg = new Package(PackageType.RenameSecurityGroup, groupName, newName);
            pkg.Send(cn);
            Package pkgRsp = Package.Receive(cn);
            // name starts as newName and is passed by ref to the read of the reply's first
            // segment, which fills it with the name the server sends back.
            string name = newName;
            Segment seg = pkgRsp.ReadSegment();
            seg.Read(ref name);
            return name;
        }

        public static bool IsSystemGroupName(string groupName)
        {
            string rsid;
            return IsSystemGroupName(groupName, out rsid);
        }

        public static bool IsSystemGroupName(string groupName, out string rsid)
        {
            // rsid is cleared first, so a false result always comes with a null rsid.
            rsid = null;
            // Checks the four names in order and stops at the first match, setting rsid to that
            // group's fixed identifier. Example: "Everyone" returns true with the second
            // identifier, while "Guests" matches none, so the method returns false and rsid stays
            // null.
            if (NameCompare.EquName(groupName, GroupNameAdministrator))
            {
                rsid = "S_GS_B639EB43-67D7-42fb-BD2E-B754BB11915B";
                return true;
            }
            else if (NameCompare.EquName(groupName, GroupNameEveryone))
            {
                rsid = "S_GS_90674E5E-AC3C-4032-9EDF-7477F2247542";
                return true;
            }
            else if (NameCompare.EquName(groupName, GroupNameEnterpriseManagerUsers))
            {
                rsid = "S_GS_D7DF3159-4621-4781-B558-9DDC65DA4253";
                return true;
            }
            else if (NameCompare.EquName(groupName, GroupNameOrganizationManagerUsers))
            {
                rsid = "S_GS_D3DF3828-25DC-464b-8CE6-55E0086DFAD3";
                return true;
            }
            return false;
        }
    }

    [DataContract]
    public class SecurityGroup : BPMObject
    {
        public SecurityGroup()
            : base()
        {
        }

        /// <summary>
        /// Asks the server for one group's definition by name and reads the reply into a new
        /// SecurityGroup, so both GroupName and SID come from the server.
        /// </summary>
        public static SecurityGroup FromName(BPMConnection cn, string groupName)
        {
            Package pkg = new Package(PackageType.GetSecurityGroupDefByGroupName,groupName);
            pkg.Send(cn);
            SecurityGroup group = new SecurityGroup();
            Package pkgRsp = Package.Receive(cn);
            pkgRsp.Read(group);
            return group;
        }

        private string _groupName;
        [DataMember(Order=0)]
        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; }
        }

        private string _sid;
        [DataMember(Order=1)]
        public string SID
        {
            get { return _sid; }
            set { _sid = value; }
        }

        [DataMember(Order=2)]
        public bool IsSystemGroup
        {
            // Worked out from GroupName on every get rather than stored; it has no setter, and
            // Write and Read do not carry it.
            get { return GroupManager.IsSystemGroupName(this.GroupName); }
        }

        #region IPackable 成员

        /// <summary>
        /// Name, then SID, inside one segment; Read must take them in this same order.
        /// </summary>
        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_groupName);
            pkg.Write(_sid);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _groupName);
            seg.Read(ref _sid);
        }

        #endregion
    }

    /// <summary>
    /// Groups keyed by GroupName. GetNewItem hands out blank SecurityGroup objects and InterAdd
    /// appends them, the two members IPackableCollection requires.
    /// </summary>
    public class SecurityGroupCollection : BPMList<SecurityGroup>, IPackableCollection
    {
        protected override string GetKey(SecurityGroup value)
        {
            return value.GroupName;
        }

        #region IPackableCollection 成员

        public virtual IPackableItem GetNewItem()
        {
            return new SecurityGroup();
        }

        public void InterAdd(IPackableItem value)
        {
            base.Add((value as SecurityGroup));
        }
        #endregion
    }
}
