/*
 * Pairs a resource identifier with its list of access-control entries and answers whether a
 * security token holds a given permission on that resource. Write and Read put the identifier in
 * its own segment and then the entry collection after it, so the two must stay in step.
 * FindLocalACE and FindInherACE use EquRole to find entries for the same principal. HasPermision
 * uses FindLocalACE so that a local deny can cancel an inherited allow.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using BPM.Client;

namespace BPM.Client.Security
{
    /// <summary>
    /// 资源访问授权表
    /// </summary>
    [DataContract]
    public class URACL : BPMObject
    {
        /// <summary>
        /// 资源标识
        /// </summary>
        [DataMember(Order = 0)]
        public string RSID
        {
            get { return _rsid; }
            set { _rsid = value; }
        }
        private string _rsid; /// 资源标识
        /// <summary>
        /// 资源控制ACE表
        /// </summary>
        [DataMember(Order = 1)]
        public URACECollection ACEs
        {
            get { if (_aces == null) _aces = new URACECollection(); return _aces; }
            set { _aces = value; }
        }

        #region  * 包交换 读写..

        private URACECollection _aces; /// 权限控制项集合

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_rsid);
            pkg.EndSegment();
            // The entry collection is written outside the identifier's segment, and Read takes it
            // from the package after that segment.
            pkg.Write(ACEs);
        }

        public override void Read(Package pkg)
        {
            Segment sg = pkg.ReadSegment();
            sg.Read(ref _rsid);
            pkg.Read(ACEs);
        }
        #endregion

        #region  *  权限计算功能函数

        /// <summary>
        /// 查找和Role相符的继承ACE
        /// </summary>
        /// <param name="roleACE"></param>
        /// <returns></returns>
        public URACE FindInherACE(URACE roleACE)
        {
            // Returns the first matching inherited entry in list order, or null when none matches.
            foreach (URACE ace in this.ACEs)
            {
                if (!ace.Inherited) continue;
                if (!ace.EquRole(roleACE)) continue;
                return ace;
            }
            return null;
        }

        public URACE FindLocalACE(URACE roleACE)
        {
            foreach (URACE ace in this.ACEs)
            {
                if (ace.Inherited) continue;
                if (!ace.EquRole(roleACE)) continue;
                return ace;
            }
            return null;
        }

        /// <summary>
        /// 判断是否具有指定权限
        /// </summary>
        /// <param name="token"></param>
        /// <param name="permCheck"></param>
        /// <returns></returns>
        public bool HasPermision(SecurityToken token, string permCheck)
        {
            if (token == null)
                return false;
            // A token holding this fixed SID is granted any permission before any entry is
            // examined.
            if (token.ContainsSID("S_GS_B639EB43-67D7-42fb-BD2E-B754BB11915B"))/// 有系统访问权限授权
                return true;
            foreach (URACE ace in this.ACEs)
            {
                if (!ace.AllowPermision.Contains(permCheck)) continue;
                // Example: an inherited entry for group g allows "Read" and a local entry for g
                // denies "Read", so the inherited allow is skipped. A local entry is cancelled
                // only by its own deny list.
                if (ace.Inherited)
                {
                    URACE localACE = FindLocalACE(ace);
                    if (localACE != null && localACE.DenyPermision.Contains(permCheck))
                        continue;
                }
                else
                {
                    if (ace.DenyPermision.Contains(permCheck))
                        continue;
                }
                // The first entry that allows the permission, is not denied and names a SID held
                // by the token grants it. The leadership-token list is not consulted here.
                if (!token.ContainsSID(ace.SID))
                    continue;
                return true;
            }
            return false;
        }
        #endregion
    }

}
