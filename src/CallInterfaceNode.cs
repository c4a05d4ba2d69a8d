/*
 * Describes a flow node that calls a remote interface, holding candidate server entries and the
 * mapping between flow variables and the call's input and output parameters. Both collections are
 * created on first get, so they are never null when written. Write and Read keep one order: base
 * data, one segment, RemoteServers, CallDataMap.
 */
namespace BPM.Client
{
    /// <summary>
    /// 调用远程接口的节点
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class CallInterfaceNode : AdapterNode
    {
        public CallInterfaceNode()
            : base( FlowElementType.CallInterfaceNode )
        { }

        private BPMOutServerCollection _remoteServers;
        /// <summary>
        /// 调用方式备选集合
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public BPMOutServerCollection RemoteServers
        {
            get
            {
                if( this._remoteServers == null )
                    this._remoteServers = new BPMOutServerCollection();
                return this._remoteServers;
            }
            set
            {
                this._remoteServers = value;
            }
        }

        private FlowDataSet _callDataMap;
        /// <summary>
        /// 流程变量与远调接口入参和出参映射
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonConverter(typeof(BPM.Client.Json.Converters.FlowDataSetConverter), "", "DataType,DefaultValue")]
        public FlowDataSet CallDataMap
        {
            get
            {
                if( this._callDataMap == null )
                    this._callDataMap = new FlowDataSet();
                return this._callDataMap;
            }
            set
            {
                this._callDataMap = value;
            }
        }

        #region IPackable 成员

        public override void Write( Package pkg )
        {
            base.Write( pkg );

            // This class writes an empty segment of its own, and Read skips it with ReadSegment at
            // the same point, so any field added here needs a matching read there.
            pkg.BeginSegment();
            pkg.EndSegment();

            pkg.Write( this.RemoteServers );
            pkg.Write( this.CallDataMap );
        }
        public override void Read( Package pkg )
        {
            base.Read( pkg );

            pkg.ReadSegment();

            pkg.Read( this.RemoteServers );
            pkg.Read( this.CallDataMap );
        }

        #endregion
    }
}
