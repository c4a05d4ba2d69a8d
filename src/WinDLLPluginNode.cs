/*
 * A plugin node with no fields beyond its base. It still writes an empty segment after the base
 * data and reads one back, which gives it the same package layout as the other node types.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Sql;
using System.Data.SqlClient;

namespace BPM.Client
{
    public class WinDLLPluginNode: PluginNode
    {
        /// <summary>
        /// 使用默认参数初始化 BPM.Client.WinDLLPluginNode 类的新实例。
        /// </summary>
        public WinDLLPluginNode():base(FlowElementType.WinDLLPluginNode)
        {
        }

        /// <summary>
        /// 从包中读入内容
        /// </summary>
        public override void Read(Package pkg)
        {
            base.Read(pkg);
            
            // This consumes the empty segment that Write emits, so the package position stays
            // aligned.
            pkg.ReadSegment();
        }

        /// <summary>
        /// 把内容写入到包中
        /// </summary>
        public override void Write(Package pkg)
        {
            base.Write(pkg);
            pkg.BeginSegment();
            pkg.EndSegment();
        }
    }
}
