/*
 * Holds the SIDs that make up one account's identity, both as plain strings and as typed SIDPair
 * entries, fetched together from the server by GetTokenOf.
 */
using System;

namespace BPM.Client.Security
{
    public sealed class SecurityToken
    {
        public SecurityToken()
        {
            _sids = new BPMObjectNameCollection();
            _sidPairs = new SIDPairCollection();
        }

        internal SecurityToken(BPMObjectNameCollection sids, SIDPairCollection sidPairs)
        {
            _sids = sids;
            _sidPairs = sidPairs;
        }

        public BPMObjectNameCollection SIDs
        {
            get
            {
                // Recreated when null, since the internal constructor stores whatever collection
                // it is given.
                if (_sids == null) _sids = new BPMObjectNameCollection();
                return _sids;
            }
        }

        private BPMObjectNameCollection _sids = new BPMObjectNameCollection();

        public SIDPairCollection SIDPairs
        {
            get
            {
                if (_sidPairs == null) _sidPairs = new SIDPairCollection();
                return _sidPairs;
            }
        }

        private SIDPairCollection _sidPairs = new SIDPairCollection();

        public bool ContainsSID(string sid)
        {
            // Looks only at the plain SID list, not at SIDPairs.
            return _sids.Contains(sid);
        }

        public static SecurityToken GetTokenOf(BPMConnection cn, string account)
        {
            Package pkg = new Package(PackageType.GetSecurityIdentity, account);
            pkg.Send(cn);
            Package pkgResp = Package.Receive(cn);

            // The reply holds the plain SID list first and the pairs after it, so these two reads
            // must stay in this order.
            BPMObjectNameCollection sids = new BPMObjectNameCollection();
            pkgResp.Read(sids);
            SIDPairCollection sidPairs = new SIDPairCollection();
            pkgResp.Read(sidPairs);

            return new SecurityToken(sids, sidPairs);
        }
        
        /// <summary>
        /// One shared instance with empty lists; anything added to its collections is seen by every
        /// user of Empty.
        /// </summary>
        public static SecurityToken Empty = new SecurityToken();
    }
}
