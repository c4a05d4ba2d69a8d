/*
 * Moves an output node's server collection and export data set into and out of a Package, after
 * the base adapter-node data. Write emits an empty segment before the two collections, and Read
 * reads and discards a segment at the same point so that both sides stay aligned.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace BPM.Client
{
	public class OutNode : AdapterNode
	{
		private FlowDataSet _exportDataSet;
		public FlowDataSet ExportDataSet
		{
			get 
			{
				if(_exportDataSet == null)
					_exportDataSet = new FlowDataSet();
				return _exportDataSet;
			}
			set {_exportDataSet=value;}
		}

        /// <summary>
        /// 导出服务器集合
        /// </summary>
		private BPMOutServerCollection _remoteServers;
		/// <summary>
		/// The getter creates an empty collection on first use, so Read can fill it and Write never
		/// receives null.
		/// </summary>
		public BPMOutServerCollection RemoveServers
		{
			get 
			{
				if(_remoteServers == null)
					_remoteServers = new BPMOutServerCollection();
				return _remoteServers;
			}
			set {_remoteServers=value;}
		}

        /// <summary>
        /// 构造函数
        /// </summary>
		public OutNode():base(FlowElementType.OutNode)
		{
		}
        
        /// <summary>
        /// 从包中读入内容
        /// </summary>
        public override void Read(Package pkg)
        {
            base.Read(pkg);
            // The result is discarded; this call only consumes the empty segment that Write emits.
            pkg.ReadSegment();
            pkg.Read(RemoveServers);
            pkg.Read(ExportDataSet);
        }
        
        /// <summary>
        /// 把内容写入到包中
        /// </summary>
        public override void Write(Package pkg)
        {
            base.Write(pkg);
            pkg.BeginSegment();
            pkg.EndSegment();
            pkg.Write(RemoveServers);
            pkg.Write(ExportDataSet);
        }

	}
}
