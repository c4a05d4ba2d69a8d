/*
 * Configures an adapter node that writes flow data to an XML file. It holds the schema flag,
 * server name, path, file name, encoding and overwrite flag, plus an export data set. Path and
 * FileName are stored as AspxBlock templates but exposed as their text. Serialization writes the
 * base node, then a segment with six settings in fixed order, then the export data set outside
 * that segment. Read mirrors that order exactly.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BPM.Client
{
  /// <summary>
    /// XML适配器
  /// </summary>
  [DataContract]
  public class XMLAdapterNode : AdapterNode
  {
    private FlowDataSet _exportDataSet;

    private bool _bySchema = true;
    string _serverName = string.Empty;
    /// <summary>
    /// The default file name is a template with an inline expression for the parent task's ID, so
    /// the name varies by task. It is built with a second constructor argument that the setters do
    /// not pass.
    /// </summary>
    AspxBlock _fileName = new AspxBlock("TaskID_<%=CurStep.ParentTask.TaskID%>.xml", true);
    /// <summary>
    /// Starts as an empty block rather than null, so Path returns its text instead of null before
    /// anything is set.
    /// </summary>
    AspxBlock _path = new AspxBlock();
    BPMEncodeType _encodeType = BPMEncodeType.UTF8;
    bool _overwrite = false;

    /// <summary>
    /// 构造方法
    /// </summary>
    public XMLAdapterNode() : base(FlowElementType.XMLAdapterNode) { }
    
    /// <summary>
    /// 按照已经定义的Schema输出
    /// </summary>
    [DataMember]
    public bool BySchema
    {
      get { return _bySchema; }
      set { _bySchema = value; }
    }

    /// <summary>
      /// 输出的服务器名
    /// </summary>
    [DataMember]
    public string ServerName
    {
      get { return _serverName; }
      set { _serverName = value; }
    }

    /// <summary>
      /// 输出的路径
    /// </summary>
    [DataMember]
    public string Path
    {
      // Returns null only when no block is held; otherwise it returns the stored template text.
      get { if (_path == null) return null; else return _path.AspxText; }
      // Wraps the given text in a new block with the one-argument constructor. Setting FileName to
      // its default text therefore does not rebuild the default block exactly.
      set { _path = new AspxBlock(value); }
    }

    /// <summary>
      /// 输出的文件名
    /// </summary>
    [DataMember]
    public string FileName
    {
      get { if (_fileName == null) return null; else return _fileName.AspxText; }
      set { _fileName = new AspxBlock(value); }
    }

    /// <summary>
      /// 文件编码
    /// </summary>
    [DataMember]
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public BPMEncodeType EncodeType
    {
      get
      {
        return _encodeType;
      }
      set { _encodeType = value; }
    }
    
    /// <summary>
      ///  覆盖文件
    /// </summary>
    [DataMember]
    public bool Overwrite
    {
      get
      {
        return _overwrite;
      }
      set { _overwrite = value; }
    }

    /// <summary>
      /// XML转换目标数据集
    /// </summary>
    [DataMember]
    [JsonConverter(typeof(BPM.Client.Json.Converters.FlowDataSetConverter), "",
     "DataType,DefaultValue,AllowExport,MapTo")]
    public FlowDataSet ExportDataSet
    {
      get
      {
        if (_exportDataSet == null)
          _exportDataSet = new FlowDataSet();
        return _exportDataSet;
      }
      set { _exportDataSet = value; }
    }

    public override void Write(Package pkg)
    {
      base.Write(pkg);
      // The segment holds the six scalar and template settings. Their order here must match the
      // reads in Read.
      pkg.BeginSegment();

      pkg.Write(_bySchema);
      pkg.Write(_serverName);
      pkg.Write(_fileName);
      pkg.Write(_path);

      // The encoding is written through WriteIEnum and read back with seg.Read(ref _encodeType).
      pkg.WriteIEnum(_encodeType);
      pkg.Write(_overwrite);
      pkg.EndSegment();
      // Written after EndSegment, so it sits outside the segment; Read takes it from pkg, not seg.
      pkg.Write(ExportDataSet);
    }

    public override void Read(Package pkg)
    {
      base.Read(pkg);
      // All six settings are read from this segment in the same order Write used: schema flag,
      // server, file name, path, encoding, overwrite.
      Segment seg = pkg.ReadSegment();

      seg.Read(ref _bySchema);
      seg.Read(ref _serverName);
      seg.Read(ref _fileName);
      seg.Read(ref _path);

      seg.Read(ref _encodeType);
      seg.Read(ref _overwrite);
      // Fills the existing export set returned by the getter, after the segment has been fully
      // read.
      pkg.Read(ExportDataSet);
    }
  }
}
