/*
 * Stores which .NET assembly, type and method a flow node calls, plus its parameter list, and
 * moves these into and out of a Package. Write emits the base node data, then one segment with the
 * four strings, then the parameters outside that segment. Read must consume them in exactly that
 * order, so a new field has to go into both methods at the same position.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace BPM.Client
{
	public class DotNetPluginNode : PluginNode
	{
		private string _dllName;
		public string DllName
		{
			get {return _dllName;}
			set {_dllName=value;}
		}

		private string _methodDefine;
		public string MethodDefine
		{
			get {return _methodDefine;}
			set {_methodDefine=value;}
		}

		private string _methodName;
		public string MethodName
		{
			get {return _methodName;}
			set {_methodName=value;}
		}

		/// <summary>
		/// The getter creates this collection on first access, so Read can load into it and Write
		/// never passes null.
		/// </summary>
		private BPMParamInfoCollection _params;
		public BPMParamInfoCollection Params
		{
			get 
			{
				if(_params==null)
					_params=new BPMParamInfoCollection();
				return _params;
			}
			set {_params=value;}
		}

		private string _typeName;
		public string TypeName
		{
			get {return _typeName;}
			set {_typeName=value;}
		}

        /// <summary>
        /// 构造函数
        /// </summary>
		public DotNetPluginNode():base(FlowElementType.DotNetPluginNode)
		{
		}
 
        /// <summary>
        /// 从包中读入内容
        /// </summary>
        public override void Read(Package pkg)
        {
            base.Read(pkg);
            Segment seg = pkg.ReadSegment();

            // The string order must mirror Write: assembly, type, method name, method definition.
            seg.Read(ref _dllName);
            seg.Read(ref _typeName);
            seg.Read(ref _methodName);
            seg.Read(ref _methodDefine);
            // Parameters come from the package itself, not the segment, because Write places them
            // after EndSegment.
            pkg.Read(Params);
        }
        
        /// <summary>
        /// 把内容写入到包中
        /// </summary>
        public override void Write(Package pkg)
        {
            base.Write(pkg);
            pkg.BeginSegment();

            pkg.Write(_dllName);
            pkg.Write(_typeName);
            pkg.Write(_methodName);
            pkg.Write(_methodDefine);
            pkg.EndSegment();
            pkg.Write(Params);
        }
	}
}
