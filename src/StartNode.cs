/*
 * Defines a flow's start node: a human process node with fixed read form, edit, check, manage
 * attachments and attach permissions, whose only supported system link is flow end. It adds a
 * PersistParams string that is serialized after the base node's data in its own package segment.
 * Write and Read keep the same order so the segment lines up.
 */
using System.Runtime.Serialization;

namespace BPM.Client
{
  /// <summary>
    /// 开始结点
  /// </summary>
  [DataContract]
  public class StartNode : HumanProcessNode
  {
    /// <summary>
    /// A static array shared by all start nodes, so its content must not be changed per instance.
    /// </summary>
    internal static SystemLinkType[] _supportedSystemLinkTypes = new SystemLinkType[] { SystemLinkType.FlowEnd };
    
    /// <summary>
    /// 获取支持的系统连线
    /// </summary>
    protected override SystemLinkType[] SupportedSystemLinkTypes
    {
      get
      {
        return _supportedSystemLinkTypes;
      }
    }

    protected string _persistParams = null;
    /// <summary>
      /// 构造函数
    /// </summary>
    public StartNode()
      : base((NodePermision.ReadForm
      | NodePermision.Edit | NodePermision.Check
      | NodePermision.ManageAttachments | NodePermision.Attach), FlowElementType.StartNode)
    {
    }

    [DataMember]
    public string PersistParams
    {
      get { return _persistParams; }
      set { _persistParams = value; }
    }

    /// <summary>
      /// 写入到数据包中
    /// </summary>
    /// <param name="pkg"></param>
    public override void Write(Package pkg)
    {
      base.Write(pkg);
      // The parameter string goes in its own segment, which Read takes back with a single
      // ReadSegment.
      pkg.BeginSegment();
      pkg.Write(_persistParams);
      pkg.EndSegment();
    }

    /// <summary>
    /// 从数据包中读入
    /// </summary>
    /// <param name="pkg"></param>
    public override void Read(Package pkg)
    {
      base.Read(pkg);
      Segment seg = pkg.ReadSegment();
      // Reads through ref straight into the backing field. It must come after base.Read to match
      // the order used by Write.
      seg.Read(ref _persistParams);
    }
  }
}
