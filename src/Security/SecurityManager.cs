/*
 * Sends object-level security requests over a BPMConnection: reading, generating, inheriting and
 * saving ACLs, checking permissions, and translating between SIDs and object names. Each method
 * builds a Package, sends it, receives the reply, and then reads an ACL, a bool, a string or a
 * name list from it. The private GetACL and GenInheriACL take a type and a namespace. Their public
 * overloads pass null for both, except the OU overload, which passes "ou" and the OU's NameSpace.
 */
namespace BPM.Client.Security
{
    public class SecurityManager
    {
        private static ACL GetACL(BPMConnection cn, string rsid, string type, string nameSpace)
        {
            Package pkg = new Package(PackageType.GetObjectACL, rsid, type, nameSpace);
            pkg.Send(cn);
            Package pkgRsp = Package.Receive(cn);
            ACL acl = new ACL();
            pkgRsp.Read(acl);
            return acl;
        }

        private static ACL GenInheriACL(BPMConnection cn, string inheriFromRSID, string type, string nameSpace)
        {
            // Returns the ACL the server builds from inheriFromRSID; InheriACL instead sends both
            // RSIDs under AddInheri and reads nothing back.
            Package pkg = new Package(PackageType.GenInheriACL, inheriFromRSID, type, nameSpace);
            pkg.Send(cn);
            Package pkgRsp = Package.Receive(cn);
            ACL acl = new ACL();
            pkgRsp.Read(acl);
            return acl;
        }

        public static ACL GenInheriACL(BPMConnection cn, string inheriFromRSID)
        {
            return GenInheriACL(cn, inheriFromRSID, null, null);
        }

        public static void InheriACL(BPMConnection cn, string inheriFromRSID, string rsid)
        {
            Package pkg = new Package(PackageType.AddInheri, inheriFromRSID, rsid);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        public static bool CheckPermision(BPMConnection cn, string rsid, BPMPermision permCheck)
        {
            Package pkg = new Package(PackageType.CheckPermisionByRSID, rsid, null, null, permCheck);
            pkg.Send(cn);
            Package pkgRsp = Package.Receive(cn);
            // hasPermision starts false and is overwritten by the value read from the reply's
            // first segment.
            bool hasPermision = false;
            Segment seg = pkgRsp.ReadSegment();
            seg.Read(ref hasPermision);
            return hasPermision;
        }

        public static bool CheckTaskAccessPermision(BPMConnection cn, int taskid, BPMPermision perm, string account)
        {
            Package pkg = new Package(PackageType.CheckTaskAccessPermision, taskid, perm, account);
            pkg.Send(cn);
            Package pkgRsp = Package.Receive(cn);
            bool hasPermision = false;
            Segment seg = pkgRsp.ReadSegment();
            seg.Read(ref hasPermision);
            return hasPermision;
        }

        public static ACL GetACL(BPMConnection cn, string rsid)
        {
            return GetACL(cn, rsid, null, null);
        }

        public static ACL GetACL(BPMConnection cn, OU ou)
        {
            return GetACL(cn, ou.RSID, "ou", ou.NameSpace);
        }

        public static void SaveACL(BPMConnection cn, SecurityResType resType, string resName, string rsid, ACL acl)
        {
            Package pkg = new Package(PackageType.SaveACL, resType, resName, rsid, acl);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        public static void SaveACL(BPMConnection cn, SecurityResType resType, string resName,  ACL acl)
        {
            // rsid is sent as null, so only resType and resName identify the resource in this
            // request.
            SaveACL(cn, resType, resName, null, acl);
        }

        public static string TryGetObjectNameFromSID(BPMConnection cn, SIDType sidType, string sid)
        {
            Package pkg = new Package(PackageType.TryGetObjectNameFromSID, sidType, sid);
            pkg.Send(cn);
            Package pkgRsp = Package.Receive(cn);
            // objectName stays null unless the reply fills it; RDACE.GetSIDDisplayName treats null
            // or empty as not found and shows the SID instead.
            string objectName = null;
            Segment seg = pkgRsp.ReadSegment();
            seg.Read(ref objectName);
            return objectName;
        }

        /// <summary>
        /// The reverse lookup of TryGetObjectNameFromSID, built the same way.
        /// </summary>
        public static string GetSIDFromObjectName(BPMConnection cn, SIDType sidType, string objName)
        {
            Package pkg = new Package(PackageType.GetSIDFromObjectName, sidType, objName);
            pkg.Send(cn);
            Package pkgRsp = Package.Receive(cn);
            string sid = null;
            Segment seg = pkgRsp.ReadSegment();
            seg.Read(ref sid);
            return sid;
        }

        /// <summary>
        /// Returns the SIDs as plain strings in a BPMObjectNameCollection, not as SIDPair entries.
        /// </summary>
        public static BPMObjectNameCollection GetMemberRoleSIDs(BPMConnection cn, string memberFullName)
        {
            Package pkg = new Package(PackageType.GetMemberRoleSIDs, memberFullName);
            pkg.Send(cn);
            Package pkgRsp = Package.Receive(cn);
            BPMObjectNameCollection roleSIDs = new BPMObjectNameCollection();
            pkgRsp.Read(roleSIDs);
            return roleSIDs;
        }
    }
}
