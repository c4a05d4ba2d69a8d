/*
 * Holds which user properties a user may edit about themselves, as a list of property names plus a
 * flag choosing whether the list excludes or includes. Load and Save exchange the whole object
 * with the server over a BPMConnection. They use Read and Write, which share one segment holding
 * the flag and then the list.
 */
using System;
using System.Security;
using System.Runtime.CompilerServices;

using BPM;


namespace BPM.Client 
{
    public class UserInfoSelfMantSetting : BPMObject
    {
        #region 属性
        private BPMObjectNameCollection _fields = null;
        private bool _useExclude = false;
        #endregion

        #region 方法
        
        /// <summary>
        /// 指示某个属性是否允许被修改
        /// </summary>
        /// <param name="prop">属性类型</param>
        public bool CanWrite(UserProperty prop)
        {
            string propKey = prop.ToString();
            bool found = this.Fields.Contains(propKey);
            bool write = false;

            // With exclusion on, a listed property is read-only and an unlisted one is writable;
            // with it off, only listed properties are writable. The last branch covers both
            // unlisted cases by returning the flag itself; for example, exclusion off and property
            // absent gives false.
            if (this._useExclude && found)
            {
                write = false;
            }
            else if (!this._useExclude && found)
            {
                write = true;
            }
            else 
            { 
                write = this._useExclude; 
            }

            return write;
        }

        public void Load(BPMConnection cn)
        {
            new Package(PackageType.GetUserInfoSelfMantSetting).Send(cn);
            Package.Receive(cn).Read(this);
        }


        public override void Read(Package pkg)
        {
            Segment segment = pkg.ReadSegment();
            segment.Read(ref this._useExclude);
            segment.Read(ref this._fields);
        }

        public void Save(BPMConnection cn)
        {
            new Package(PackageType.SetUserInfoSelfMantSetting,this).Send(cn);
            // The reply is received and discarded so the exchange completes before Save returns.
            Package.Receive(cn);
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
               pkg.Write(this.UserExclude);
               pkg.Write(this.Fields);
            pkg.EndSegment();
        }

        #endregion

        #region 属性

        public BPMObjectNameCollection Fields
        {
            get
            {
                if (this._fields == null)
                {
                    this._fields = new BPMObjectNameCollection();
                }
                return this._fields;
            }
            set
            {
                this._fields = value;
            }
        }


        public bool UserExclude
        {
            get
            {
                return this._useExclude;
            }
            set
            {
                this._useExclude = value;
            }
        }
        #endregion


    }
}
