/*
 * A time trigger node holds a frequency schedule and two flow data sets: a control set and an
 * initial create-record set. Each property getter creates an empty object on first access, so
 * reading them never yields null. Write and Read go through these getters, so unset parts are sent
 * or filled as empty objects. The wire order is the base node, an empty segment, then frequency,
 * control set and create-record set.
 */
using BPM;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BPM.Client
{
  /// <summary>
    /// 时间触发器结点
  /// </summary>
  [DataContract]
  public class TimeTriggerNode : TriggerNode
  {
    protected Frequency _frequency = null;
    protected FlowDataSet _dataSet = null;
    protected FlowDataSet _initCreateRecordSet = null;
      /// <summary>
      /// 构造函数
      /// </summary>
    public TimeTriggerNode() : base(FlowElementType.TimeTriggerNode) { }

    /// <summary>
      /// 频率触发，包括一次性，每个时间间隔，每天，每周，每月，每年
    /// </summary>
    [DataMember]
    public Frequency Frequency
    {
      get
      {
        // Created lazily, so a value set to null is replaced by a new empty Frequency on the next
        // read.
        if (_frequency == null) _frequency = new Frequency();
        return _frequency;
      }
      set { _frequency = value; }
    }

    [DataMember, JsonConverter(typeof(BPM.Client.Json.Converters.FlowDataSetConverter), "Filter", "DefaultValue")]
    public FlowDataSet ControlDataSet
    {
      get
      {
        // Same lazy rule as Frequency; serialization relies on this so that it never writes or
        // reads into a null set.
        if (_dataSet == null) _dataSet = new FlowDataSet();
        return _dataSet;
      }
      set { _dataSet = value; }
    }

    [DataMember]
    [JsonConverter(typeof(BPM.Client.Json.Converters.FlowDataSetConverter),
    "CreateRecordType", "DefaultValue")]
    public FlowDataSet InitCreateRecordSet
    {
      get
      {
        if (_initCreateRecordSet == null) _initCreateRecordSet = new FlowDataSet();
        return _initCreateRecordSet;
      }
      set { _initCreateRecordSet = value; }
    }
    
    /// <summary>
    /// 写入到数据包中
    /// </summary>
    /// <param name="pkg"></param>
    public override void Write(Package pkg)
    {
      base.Write(pkg);
      pkg.BeginSegment();
      // The segment is written empty. Read still consumes it with ReadSegment, so the objects that
      // follow stay at matching positions.
      pkg.EndSegment();
      // These three go outside the segment, in this fixed order, which Read must repeat.
      pkg.Write(this.Frequency);
      pkg.Write(ControlDataSet);
      pkg.Write(InitCreateRecordSet);
    }

    /// <summary>
    /// 从数据包中读入
    /// </summary>
    /// <param name="pkg"></param>
    public override void Read(Package pkg)
    {
      base.Read(pkg);
      // Skips the empty segment that Write emits, and discards its result.
      pkg.ReadSegment();
      // Reads into the existing objects returned by the getters, so they are filled in place
      // rather than replaced.
      pkg.Read(this.Frequency);
      pkg.Read(ControlDataSet);
      pkg.Read(InitCreateRecordSet);
    }
  }
}
