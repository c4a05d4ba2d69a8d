/*
 * Holds an include-or-exclude list of field names that decides which user properties self-service
 * may write, writes both values as one package segment, and loads or saves the setting over a
 * connection.
 */
using System.Runtime.Serialization;
using System;

namespace BPM.Client
{
	[DataContract]
	public class AccountSelfServicesSetting : BPMObject
	{

		private bool _useExclude = false;

		private BPMObjectNameCollection _fields;
		[DataMember]
		public BPMObjectNameCollection Fields
		{
			get
			{
				// Lazily creates an empty collection so Fields never returns null, even after a
				// null set.
				if(_fields == null)
					_fields = new BPMObjectNameCollection();
				return _fields;
			}
			set
			{
				_fields = value;
			}
		}

		public bool UseExclude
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

		/// <summary>
		/// UseExclude inverts membership: when false, only listed names are writable; when true,
		/// listed names are blocked and every other name is writable.
		/// </summary>
		public bool CanWrite(UserProperty prop)
		{
			string propName = prop.ToString();

			if(this.Fields.Contains(propName))
			{
				if(this._useExclude)
					return false;
				else
					return true;
			}
			else
			{
				if(this._useExclude)
					return true;
				else
					return false;
			}
		}

		public override void Write(Package pkg)
		{
			pkg.BeginSegment();
			pkg.Write(this.UseExclude);
			pkg.Write(this.Fields);
			pkg.EndSegment();
		}

		public override void Read(Package pkg)
		{
			// Must read in the same order Write writes: the flag first, then the fields.
			Segment seg = pkg.ReadSegment();
			seg.Read(ref this._useExclude);
			seg.Read(ref this._fields);
		}

		#region // Client code generator

		public void Load(BPMConnection cn)
		{
			Package requestPackage = new Package(PackageType.AccountSelfServicesSettingGet);
			requestPackage.Send(cn);
			Package answer = Package.Receive(cn);
			answer.Read(this);
		}

		public void Save(BPMConnection cn)
		{
			Package requestPackage = new Package(PackageType.AccountSelfServicesSettingPut, this);
			requestPackage.Send(cn);
			// The reply is received only to wait for the server; its content is discarded.
			Package.Receive(cn);
		}

		#endregion
	}
}
