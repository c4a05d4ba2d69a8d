/*
 * Sends record-level security requests for a row identified by table name and key, optionally in a
 * named data source. Every operation comes as a pair of overloads: the shorter one passes null for
 * datasourceName, and the longer one puts datasourceName first in the Package, sends it and
 * receives the reply. The permission checks return bool values from the reply, and LoadACL returns
 * an RDACL read from it; the remaining calls ignore the reply.
 */
namespace BPM.Client.Security
{
    public class RecordSecurityManager
    {
        public static void GenACL(BPMConnection cn, string rsid,
            string tableName, string key, BPMObjectNameCollection recordOwnerAccounts)
        {
            GenACL(cn, rsid, tableName, key, recordOwnerAccounts, null);
        }

        public static void GenACL(BPMConnection cn, string rsid,
            string tableName, string key, BPMObjectNameCollection recordOwnerAccounts, string datasourceName)
        {
            Package pkg = new Package(PackageType.GenRecordACL, datasourceName
                , rsid, tableName, key, recordOwnerAccounts);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        public static bool CheckPermision(BPMConnection cn, string tableName, string key, string permName)
        {
            return CheckPermision(cn, tableName, key, permName, null);
        }

        /// <summary>
        /// Wraps the single permission name in a one-item list and returns the first bool of the
        /// reply, the answer for that one name.
        /// </summary>
        public static bool CheckPermision(BPMConnection cn, string tableName, string key, string permName, string datasourceName)
        {
            BPMObjectNameCollection perms = new BPMObjectNameCollection();
            perms.Add(permName);
            bool[] results = CheckPermision(cn, tableName, key, perms, datasourceName);
            return results[0];
        }

        public static bool[] CheckPermision(BPMConnection cn, string tableName, string key, BPMObjectNameCollection permNames)
        {
            return CheckPermision(cn, tableName, key, permNames, null);
        }

        public static bool[] CheckPermision(BPMConnection cn, string tableName, string key, BPMObjectNameCollection permNames, string datasourceName)
        {
            Package pkg = new Package(PackageType.CheckRecordPerm, datasourceName, tableName, key, permNames);
            pkg.Send(cn);
            Package pkgRsp = Package.Receive(cn);
            // The bool array is read from the reply's first segment and returned unchanged.
            bool[] result;
            Segment seg = pkgRsp.ReadSegment();
            seg.Read(out result);
            return result;
        }

        public static RDACL LoadACL(BPMConnection cn, string tableName, string key)
        {
            return LoadACL(cn, tableName, key, null);
        }

        public static RDACL LoadACL(BPMConnection cn, string tableName, string key, string datasourceName)
        {
            Package pkg = new Package(PackageType.LoadRecordACL, datasourceName, tableName, key);
            pkg.Send(cn);
            Package pkgRsp = Package.Receive(cn);
            // A blank RDACL is filled from the reply, which supplies its table, key and entries.
            RDACL acl = new RDACL();
            pkgRsp.Read(acl);
            return acl;
        }

        public static void Public(BPMConnection cn, string tableName, string key, SIDPairCollection sids, BPMObjectNameCollection permNames,
            bool leadershipToken, string comments)
        {
            Public(cn, tableName, key, sids, permNames, leadershipToken, comments, null);
        }

        public static void Public(BPMConnection cn, string tableName, string key, SIDPairCollection sids, BPMObjectNameCollection permNames,
            bool leadershipToken, string comments, string datasourceName)
        {
            // leadershipToken and comments are sent ahead of sids and permNames, an order that
            // differs from the parameter list.
            Package pkg = new Package(PackageType.PublicForRD, datasourceName, tableName, key,
                leadershipToken, comments, sids, permNames);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        public static void Public(BPMConnection cn,
            string rsid, string tableName, string key, BPMObjectNameCollection recordOwnerAccounts)
        {
            Public(cn, rsid, tableName, key, recordOwnerAccounts, null);
        }

        /// <summary>
        /// Differs from the other Public by sending an rsid and the record owners' accounts instead
        /// of SIDs and permission names, under PublicOwnerForRD; GenACL sends the same arguments
        /// under GenRecordACL.
        /// </summary>
        public static void Public(BPMConnection cn,
            string rsid, string tableName, string key, BPMObjectNameCollection recordOwnerAccounts, string datasourceName)
        {
            Package pkg = new Package(PackageType.PublicOwnerForRD, datasourceName
                , rsid, tableName, key, recordOwnerAccounts);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        public static void SaveACL(BPMConnection cn, string tableName, string key, RDACL acl)
        {
            SaveACL(cn, tableName, key, acl, null);
        }

        public static void SaveACL(BPMConnection cn, string tableName, string key, RDACL acl, string datasourceName)
        {
            // tableName and key travel beside acl, which carries its own TableName and Key as
            // well.
            Package pkg = new Package(PackageType.SaveRecordACL, datasourceName, tableName, key, acl);
            pkg.Send(cn);
            Package.Receive(cn);
        }
    }
}
