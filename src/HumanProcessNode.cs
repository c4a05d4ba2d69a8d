/*
 * Defines three flow node types and how each is packed into and restored from a Package.
 * HumanProcessNode covers steps handled by people: forms, permissions, system links, data sets,
 * attachment and message settings, business type and recede-back groups. JoinNode and NotifyNode
 * are automatic nodes carrying a join mode, or a notification with title, body, recipients and
 * messages. Each Write calls the base Write first, then writes one segment of scalar fields
 * followed by collections, and each Read must consume the same items in the same order. Boolean
 * markers written as true tell Read which optional collections follow; a package carrying false
 * for one skips that collection.
 */
using System;

namespace BPM.Client
{
    [System.Runtime.Serialization.DataContract]
    public class HumanProcessNode : ProcessNode
    {
        /// <summary>
        /// Stores the permission given here; Read later replaces it with the packed value.
        /// </summary>
        public HumanProcessNode( NodePermision permision, FlowElementType eleType )
            : base( eleType )
        {
            this._permision = permision;
        }

        private string _form = string.Empty;
        /// <summary>
        /// 表示此环节关联的表单名称
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Form
        {
            get
            {
                return _form;
            }
            set
            {
                _form = value;
            }
        }
        private string _mobileForm = string.Empty;
        /// <summary>
        /// 表示此环节关联的移动表单名称
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string MobileForm
        {
            get
            {
                return _mobileForm;
            }
            set
            {
                _mobileForm = value;
            }
        }

        /// <summary>
        /// Written with WriteLEnum inside the segment; Read replaces it, then uses the value it
        /// read to build SystemLinks when the package has no stored links.
        /// </summary>
        private NodePermision _permision = NodePermision.None;
        /// <summary>
        /// 权限
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonConverter( typeof( BPM.Json.Converters.EnumArrayConverter ), typeof( NodePermision ) )]
        public NodePermision Permision
        {
            get { return _permision; }
            set { _permision = value; }
        }
        /// <summary>
        /// 系统预定义连接
        /// </summary>
        private SystemLinkCollection _systemLinks = new SystemLinkCollection();
        /// <summary>
        /// Created eagerly, and the getter recreates the collection if it was set to null, so Write
        /// and Read always have an object to work on.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public SystemLinkCollection SystemLinks
        {
            get
            {
                if( _systemLinks == null )
                    _systemLinks = new SystemLinkCollection();
                return _systemLinks;
            }
            set
            {
                _systemLinks = value;
            }
        }

        /// <summary>
        /// Internal, so other classes in the assembly can reach the field directly; it defaults to
        /// true and travels in the segment right after RecedeBackGroup.
        /// </summary>
        internal bool _pickbackUnProcessedStepOnly = true;
        /// <summary>
        /// 取回未操作的步骤
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public virtual bool PickBackUnProcessedStepOnly
        {
            get { return _pickbackUnProcessedStepOnly; }
            set { _pickbackUnProcessedStepOnly = value; }
        }

        /// <summary>
        /// Type list passed to SystemLinks.Regular at the end of Read; this class returns null, and
        /// a subclass may override it to supply its own list.
        /// </summary>
        protected virtual SystemLinkType[] SupportedSystemLinkTypes
        {
            get { return null; }
        }

        /// <summary>
        /// ControlDataSet, InitCreateRecordSet, MessageItems, AttachControl and RecedeBackExtGroups
        /// all use the same lazy getter, so Write always has an object to pack and Read fills an
        /// existing instance.
        /// </summary>
        private FlowDataSet _dataSet = null;
        /// <summary>
        /// 环节使用的数据
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonConverter( typeof( BPM.Client.Json.Converters.FlowDataSetConverter ), "AllowAddRecord,Filter,MapTo", "DefaultValue,SaveValue,AllowRead,AllowWrite,ShowSpoor" )]
        public FlowDataSet ControlDataSet
        {
            get
            {
                if( this._dataSet == null )
                    this._dataSet = new FlowDataSet();
                return this._dataSet;
            }
            set
            {
                this._dataSet = value;
            }
        }

        private FlowDataSet _initCreateRecordSet = null;
        /// <summary>
        /// 与数据存储相关的策略
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonConverter( typeof( BPM.Client.Json.Converters.FlowDataSetConverter ), "CreateRecordType", "DefaultValue" )]
        public FlowDataSet InitCreateRecordSet
        {
            get
            {
                if( _initCreateRecordSet == null )
                    _initCreateRecordSet = new FlowDataSet();
                return _initCreateRecordSet;
            }
            set
            {
                _initCreateRecordSet = value;
            }
        }

        private BPM.Client.AttachControl _attachControl;
        /// <summary>
        /// 与附件相关的策略
        /// </summary>
        public BPM.Client.AttachControl AttachControl
        {
            get
            {
                if( _attachControl == null )
                    _attachControl = new BPM.Client.AttachControl();
                return _attachControl;
            }
            set
            {
                _attachControl = value;
            }
        }

        private BPM.Client.Notify.MessageItemCollection _messageItems = null;
        /// <summary>
        /// 消息
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public BPM.Client.Notify.MessageItemCollection MessageItems
        {
            get
            {
                if( this._messageItems == null )
                    this._messageItems = new BPM.Client.Notify.MessageItemCollection();
                return this._messageItems;
            }
            set
            {
                this._messageItems = value;
            }
        }

        private bool _bizTypeInheri = true;
        /// <summary>
        /// 业务类型的处理策略
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool BizTypeInheri
        {
            get
            {
                return _bizTypeInheri;
            }
            set
            {
                _bizTypeInheri = value;
            }
        }
        private string _bizType;
        /// <summary>
        /// 预定义业务类型
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string BizType
        {
            get
            {
                return _bizType;
            }
            set
            {
                _bizType = value;
            }
        }

        /// <summary>
        /// 环节退回的起始组，为空不共享，自身：指向自己 
        /// </summary>
        internal string _recedeBackGroup = null;
        [System.Runtime.Serialization.DataMember]
        public string RecedeBackGroup
        {
            get
            {
                return _recedeBackGroup;
            }
            set
            {
                _recedeBackGroup = value;
            }
        }

        /// <summary>
        /// 环节退回的外部容器组；- 默认流程实例 
        /// </summary>
        internal BPMObjectNameCollection _recedeBackExtGroups;
        [System.Runtime.Serialization.DataMember]
        public BPMObjectNameCollection RecedeBackExtGroups
        {
            get
            {
                if( this._recedeBackExtGroups == null )
                    this._recedeBackExtGroups = new BPMObjectNameCollection();
                return this._recedeBackExtGroups;
            }
            set
            {
                this._recedeBackExtGroups = value;
            }
        }

        /// <summary>
        /// Writes the ProcessNode data first, then a segment whose field order Read mirrors one for
        /// one, then six collections in the order ControlDataSet, InitCreateRecordSet,
        /// MessageItems, AttachControl, SystemLinks, RecedeBackExtGroups.
        /// </summary>
        public override void Write( Package pkg )
        {
            base.Write( pkg );

            pkg.BeginSegment( 1 );
            pkg.Write( _form );
            #region 前版本兼容(V3.x)
            // The legacy attachment settings are written as fixed values (download, preview, print
            // and category permission, no auto print, zero file types, zero prompt) so later
            // fields keep their positions; nothing in this class stores them.
            BPM.Client.AttachPermisionType attachPermision = BPM.Client.AttachPermisionType.Download | BPM.Client.AttachPermisionType.Preview |
                 BPM.Client.AttachPermisionType.Print | BPM.Client.AttachPermisionType.AttachCategory;
            pkg.WriteIEnum( attachPermision );
            bool autoPrint = false;
            int cannotPreviewFileTypes = 0;
            AttachPromptType promptWhenGetAllOut = 0;
            pkg.Write( autoPrint );
            pkg.Write( cannotPreviewFileTypes );
            pkg.WriteIEnum( promptWhenGetAllOut );
            #endregion
            pkg.WriteLEnum( _permision );
            // Read takes this as messageItemsRaw, so MessageItems is always written and read.
            pkg.Write( true );//表示兼容
            pkg.Write( this._bizTypeInheri );
            pkg.Write( _bizType );
            // Read takes this as hasAttach, so AttachControl follows MessageItems in the stream.
            pkg.Write( true );//表示兼容
            // Read takes this as hasSystemLinks, so SystemLinks is read from the stream instead of being
            // rebuilt from the permission.
            pkg.Write( true );//表示兼容
            pkg.Write( _recedeBackGroup );
            pkg.Write( _pickbackUnProcessedStepOnly );
            // Read takes this as hasRecedeBackExtGroups, so RecedeBackExtGroups is always written
            // last.
            pkg.Write( true );//表示兼容
            // Read takes this as hasRecedeBackExpressions, which matters only for packages flagged
            // DownloadData.
            pkg.Write( true );//表示兼容
            pkg.Write( _mobileForm );
            pkg.EndSegment();

            pkg.Write( this.ControlDataSet );
            pkg.Write( this.InitCreateRecordSet );
            pkg.Write( this.MessageItems );
            pkg.Write( this.AttachControl );
            pkg.Write( this.SystemLinks );
            // The cast picks the Write overload that takes an IPackableItem for this name
            // collection.
            pkg.Write( ( IPackableItem )this.RecedeBackExtGroups );
        }
        /// <summary>
        /// Reads base data, then the segment fields in Write's order into fields and locals, then
        /// the collections, several of them gated by markers from the segment.
        /// </summary>
        public override void Read( Package pkg )
        {
            base.Read( pkg );

            // Each marker controls one optional read after the segment: messageItemsRaw for
            // MessageItems, hasAttach for AttachControl, hasSystemLinks for SystemLinks,
            // hasRecedeBackExtGroups for RecedeBackExtGroups, and hasRecedeBackExpressions for an
            // extra collection read only in DownloadData packages.
            bool hasSystemLinks = false, messageItemsRaw = false, hasRecedeBackExpressions = false, hasAttach = false, hasRecedeBackExtGroups = false;
            #region 读取版本1
            Segment seg = pkg.ReadSegment();
            seg.Read( ref _form );
            #region 前版本兼容(V3.x)
            // These locals absorb the legacy attachment fields so the fields after them line up;
            // their values are read and then dropped.
            BPM.Client.AttachPermisionType attachPermision = BPM.Client.AttachPermisionType.Download | BPM.Client.AttachPermisionType.Preview |
                BPM.Client.AttachPermisionType.Print | BPM.Client.AttachPermisionType.AttachCategory;
            bool autoPrint = false;
            int cannotPreviewFileTypes = 0;
            AttachPromptType promptWhenGetAllOut = 0;
            seg.Read( ref attachPermision );
            seg.Read( ref autoPrint );
            seg.Read( ref cannotPreviewFileTypes );
            seg.Read( ref promptWhenGetAllOut );
            #endregion
            seg.Read( ref _permision );
            seg.Read( ref messageItemsRaw );
            seg.Read( ref _bizTypeInheri );
            seg.Read( ref _bizType );
            seg.Read( ref hasAttach );
            seg.Read( ref hasSystemLinks );
            seg.Read( ref _recedeBackGroup );
            seg.Read( ref _pickbackUnProcessedStepOnly );
            seg.Read( ref hasRecedeBackExtGroups );
            seg.Read( ref hasRecedeBackExpressions );
            seg.Read( ref _mobileForm );
            #endregion

            // ControlDataSet and InitCreateRecordSet are always read; their getters create the
            // targets if they were null.
            pkg.Read( ControlDataSet );
            pkg.Read( InitCreateRecordSet );
            if( messageItemsRaw )
                pkg.Read( MessageItems );
            if( hasAttach )
                pkg.Read( this.AttachControl );

            #region 前版本兼容(V3.x)
            if( hasSystemLinks )
            {
                // Cleared first so the stored links replace, rather than add to, any links already
                // present.
                SystemLinks.Clear();
                pkg.Read( SystemLinks );
                // For DownloadData packages Read also consumes a token receiver name collection,
                // and a recede-back expression collection when its marker is set, into locals that
                // are dropped, so the stream stays aligned for RecedeBackExtGroups.
                if( pkg.Flag == PackageFlag.DownloadData )
                {
                    BPMObjectNameCollection tokenReceivers = new BPMObjectNameCollection();
                    pkg.Read( tokenReceivers );
                    if( hasRecedeBackExpressions )
                    {
                        BPMObjectNameCollection recedeBackExpressions = new BPMObjectNameCollection();
                        pkg.Read( recedeBackExpressions );
                    }
                }
            }
            else
            {
                // With no stored links, SystemLinks is built from the permission read in the
                // segment, so that field must be read before this point.
                SystemLinks.Append( _permision );
            }
            // Runs on both paths with the list from SupportedSystemLinkTypes, which is null unless
            // a subclass overrides it.
            SystemLinks.Regular( this.SupportedSystemLinkTypes );
            #endregion

            // Read last, matching the final item Write sends.
            if( hasRecedeBackExtGroups )
                pkg.Read( this.RecedeBackExtGroups );
        }
    }

    /// <summary>
    /// 协办环节
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class JoinNode : AutoProcessNode
    {
        public JoinNode()
            : base( FlowElementType.JoinNode )
        { }

        /// <summary>
        /// Defaults to AtLeastAWorksheetOver; in JSON, StringEnumConverter writes the enum's name
        /// rather than its number.
        /// </summary>
        private JoinType _joinType = JoinType.AtLeastAWorksheetOver;
        /// <summary>
        /// 处理方式
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonConverter( typeof( Newtonsoft.Json.Converters.StringEnumConverter ) )]
        public JoinType JoinType
        {
            get
            {
                return _joinType;
            }
            set
            {
                _joinType = value;
            }
        }

        #region IPackable 成员

        /// <summary>
        /// Writes base data, then one segment holding only the join mode.
        /// </summary>
        public override void Write( Package pkg )
        {
            base.Write( pkg );
            pkg.BeginSegment();
            pkg.WriteIEnum( _joinType );
            pkg.EndSegment();
        }
        /// <summary>
        /// For DownloadData packages a second segment follows with a row count, then that many
        /// segments that are skipped unread; for example, a count of 3 makes three ReadSegment
        /// calls whose contents are dropped.
        /// </summary>
        public override void Read( Package pkg )
        {
            base.Read( pkg );
            Segment seg = pkg.ReadSegment();
            seg.Read( ref _joinType );

            //前版本兼容(V3.x效果图中的回退时流程变量的自动处理)
            if( pkg.Flag == PackageFlag.DownloadData )
            {
                int rowsCount = 0;
                seg = pkg.ReadSegment();
                seg.Read( ref rowsCount );
                for( int i = 0; i < rowsCount; i++ )
                    pkg.ReadSegment();
            }
        }

        #endregion
    }

    /// <summary>
    /// 通知环节
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class NotifyNode : AutoProcessNode
    {
        public NotifyNode()
            : base( FlowElementType.NotifyNode )
        { }

        /// <summary>
        /// 通知发送类型
        /// </summary>
        protected NotifyType _NotifyType = NotifyType.SNS;
        /// <summary>
        /// 通知标题
        /// </summary>
        protected BPM.Client.AspxBlock _title = new AspxBlock();
        /// <summary>
        /// 通知正文
        /// </summary>
        protected BPM.Client.AspxBlock _message = new AspxBlock();
        /// <summary>
        /// 接收者
        /// </summary>
        protected ParticipantCollection _recipients = null;

        /// <summary>
        /// 接收者
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public ParticipantCollection Recipients
        {
            get
            {
                if( this._recipients == null )
                    this._recipients = new ParticipantCollection();
                return this._recipients;
            }
            set
            {
                this._recipients = value;
            }
        }
        protected BPM.Client.Notify.MessageItemCollection _messageItems = null;
        /// <summary>
        /// 消息
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public BPM.Client.Notify.MessageItemCollection MessageItems
        {
            get
            {
                if( this._messageItems == null )
                    this._messageItems = new BPM.Client.Notify.MessageItemCollection();
                return this._messageItems;
            }
            set
            {
                this._messageItems = value;
            }
        }

        /// <summary>
        /// Writes the notify type, title and body in one segment followed by a true marker, then
        /// Recipients and MessageItems; Read expects that order.
        /// </summary>
        public override void Write( Package pkg )
        {
            base.Write( pkg );
            pkg.BeginSegment();
            pkg.WriteIEnum( this._NotifyType );
            pkg.Write( this._title );
            pkg.Write( this._message );
            // Read takes this as messageItemsRaw, so MessageItems is always written.
            pkg.Write( true );        //表示兼容
            pkg.EndSegment();
            pkg.Write( this.Recipients );
            pkg.Write( this.MessageItems );
        }
        public override void Read( Package pkg )
        {
            base.Read( pkg );

            bool messageItemsRaw = false;
            Segment seg = pkg.ReadSegment();
            seg.Read( ref this._NotifyType );
            seg.Read( ref this._title );
            seg.Read( ref this._message );
            seg.Read( ref messageItemsRaw );
            // Recipients is read unconditionally, between the segment and the optional
            // MessageItems.
            pkg.Read( this.Recipients );
            if( messageItemsRaw )
            {
                pkg.Read( this.MessageItems );
                // Every item in MessageItems after the read has Inheri set to false.
                foreach( Client.Notify.MessageItem item in this.MessageItems )
                {
                    item.Inheri = false;
                } // foreach
            }
        }
    }
}
