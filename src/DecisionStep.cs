/*
 * Describes one decision step of a flow definition and moves it between memory and two forms.
 * DataContract/Json serialization uses the annotated properties, and a binary Package uses Write
 * and Read. Most child objects are created lazily by their getters, so Write and Read can use the
 * properties without null checks. Write puts the scalar fields into a version-2 segment and then
 * appends the child objects after it. Read must consume the same items in the same order, using
 * the segment version and presence flags to accept older packages.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;


namespace BPM.Client
{
    /// <summary>
    /// 判断环节模型
    /// </summary>
    [DataContract]
    public class DecisionStep : BPMObject
    {
        #region 属性

        /// <summary>
        /// The StepID property has no DataMember attribute, so this value travels only through
        /// Write and Read, not through DataContract serialization.
        /// </summary>
        private string _stepID;

        /// <summary>
        /// 判断环节ID
        /// </summary>
        public string StepID
        {
            get
            {
                return _stepID;
            }
            set
            {
                _stepID = value;
            }
        }

        private string _stepName;

        /// <summary>
        /// 判断环节名称
        /// </summary>
        [DataMember]
        public string StepName
        {
            get
            {
                return _stepName;
            }
            set
            {
                _stepName = value;
            }
        }
        /// <summary>
        /// Backing field for Participants, which is declared further down; it stays null until that
        /// getter first creates it.
        /// </summary>
        private ParticipantCollection _participants = null;

        /// <summary>
        /// Defaults to Pass, the same value Read picks for a pre-version-2 package whose stored
        /// flag is true.
        /// </summary>
        private NoParticipantsAction _noParticipantsAction = NoParticipantsAction.Pass;

        /// <summary>
        /// 无操作人处理方式
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public NoParticipantsAction NoParticipantsAction
        {
            get
            {
                return _noParticipantsAction;
            }
            set
            {
                _noParticipantsAction = value;
            }
        }

        private bool _jumpIfSameOwnerWithPrevStep = false;
        [DataMember]
        public bool JumpIfSameOwnerWithPrevStep
        {
            get
            {
                return _jumpIfSameOwnerWithPrevStep;
            }
            set
            {
                _jumpIfSameOwnerWithPrevStep = value;
            }
        }

        private bool _jumpIfProcessed = false;
        [DataMember]
        public bool JumpIfProcessed
        {
            get
            {
                return _jumpIfProcessed;
            }
            set
            {
                _jumpIfProcessed = value;
            }
        }

        private bool _jumpIfSameOwnerWithInitiator = false;
        [DataMember]
        public bool JumpIfSameOwnerWithInitiator
        {
            get
            {
                return _jumpIfSameOwnerWithInitiator;
            }
            set
            {
                _jumpIfSameOwnerWithInitiator = value;
            }
        }

        /// <summary>
        /// Held as a CodeBlock, while the public Condition property exposes only its text.
        /// </summary>
        private CodeBlock _condition;

        /// <summary>
        /// 条件
        /// </summary>
        [DataMember]
        public string Condition
        {
            get
            {
                // Returns null when no condition has been assigned, instead of creating an empty
                // object as the other getters do.
                return (_condition == null ? null : _condition.CodeText);
            }
            set
            {
                // Every assignment, null included, replaces the block with a new CodeBlock built
                // from the given text.
                _condition = new CodeBlock(value, true);
            }
        }

        /// <summary>
        /// 候选集生成参数
        /// </summary>
        [DataMember]
        public ParticipantCollection Participants
        {
            get
            {
                // Lazy creation means this getter never returns null, even after the setter stores
                // null; Write and Read depend on that.
                if (_participants == null) _participants = new ParticipantCollection();
                return _participants;
            }
            set
            {
                _participants = value;
            }
        }
        private ParticipantPolicy _participantPolicy = null;

        [DataMember]
        public ParticipantPolicy ParticipantPolicy
        {
            get
            {
                if (_participantPolicy == null) _participantPolicy = new ParticipantPolicy();
                return _participantPolicy;
            }
            set
            {
                _participantPolicy = value;
            }
        }

        /// <summary>
        /// The Json converter on ControlDataSet is given two comma-separated name lists, and
        /// InitCreateRecordSet gives the same converter a different pair, so each data set is
        /// configured separately.
        /// </summary>
        private FlowDataSet _dataSet = null;

        /// <summary>
        /// 表单数据集控制
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(Json.Converters.FlowDataSetConverter), new object[] { "AllowAddRecord,Filter,MapTo", "DefaultValue,SaveValue,AllowRead,AllowWrite,ShowSpoor" })]
        public FlowDataSet ControlDataSet
        {
            get
            {
                if (_dataSet == null) _dataSet = new FlowDataSet();
                return _dataSet;
            }
            set
            {
                _dataSet = value;
            }
        }

        private FlowDataSet _initCreateRecordSet = null;
        [DataMember]
        [JsonConverter(typeof(Json.Converters.FlowDataSetConverter), new object[] { "CreateRecordType", "DefaultValue" })]
        public FlowDataSet InitCreateRecordSet
        {
            get
            {
                if (_initCreateRecordSet == null) _initCreateRecordSet = new FlowDataSet();
                return _initCreateRecordSet;
            }
            set
            {
                _initCreateRecordSet = value;
            }
        }

        private TimeoutRule _timeoutRule = null;
        [DataMember]
        public TimeoutRule TimeoutRule
        {
            get
            {
                if (_timeoutRule == null) _timeoutRule = new TimeoutRule();
                return _timeoutRule;
            }
            set { _timeoutRule = value; }
        }

        /// <summary>
        /// Starts non-null, but the getter still guards because the setter accepts null.
        /// </summary>
        private RuleCollection _rules = new RuleCollection();

        /// <summary>
        /// 条件集合
        /// </summary>
        [DataMember]
        public RuleCollection Rules
        {
            get
            {
                if (_rules == null) _rules = new RuleCollection();
                return _rules;
            }
            set { _rules = value; }
        }

        private string _relatiedSprite;
        [DataMember]
        public string RelatiedSprite
        {
            get { return _relatiedSprite; }
            set { _relatiedSprite = value; }
        }

        #endregion        
        
        #region IPackable 成员

        public override void Write(Package pkg)
        {
            // Always written as 0; Read reads it back but branches on the segment version instead.
            int version = 0;

            // Segment version 2 marks the layout that stores the no-participants action as an
            // enum; Read treats lower versions as holding a bool.
            pkg.BeginSegment(2);
            pkg.Write(_stepID);
            pkg.Write(_stepName);
            pkg.Write(version);
            
            pkg.WriteIEnum(_noParticipantsAction);
            pkg.Write(_jumpIfProcessed);
            pkg.Write(_condition);

            // These three flags are always true, so every package from this method carries
            // TimeoutRule, InitCreateRecordSet and Rules after the segment; Read uses the flags to
            // skip those objects where they were written false.
            pkg.Write(true); //假装有 TimeoutRule
            pkg.Write(true); //假装有 InitCreateRecordSet
            pkg.Write(_jumpIfSameOwnerWithInitiator);
            pkg.Write(_jumpIfSameOwnerWithPrevStep);
            pkg.Write(true); //是否有Rules
            pkg.Write(_relatiedSprite);

            pkg.EndSegment();
            // Child objects follow the closed segment and are written through their getters, so
            // each one exists and is written even if never set; this order is the order Read
            // expects.
            pkg.Write(Participants);
            pkg.Write(ParticipantPolicy);
            pkg.Write(ControlDataSet);
            pkg.Write(TimeoutRule);
            pkg.Write(InitCreateRecordSet);
            pkg.Write(Rules);            
        }

        public override void Read(Package pkg)
        {
            int     version = 0;
            bool    hasTimeoutRule = false, hasInitCreateRecordSet = false, hasRules = false;
            // Scalars come from the segment; the child objects after it are read from the package
            // itself, matching Write.
            Segment seg = pkg.ReadSegment();

            seg.Read(ref _stepID);
            seg.Read(ref _stepName);
            seg.Read(ref version);
            // Example: a version-1 segment holding true yields Pass and false yields Pend; version
            // 2 and above read the enum written by WriteIEnum.
            if (seg.Version < 2)
            {
                bool noParticipantsPass = true;
                seg.Read(ref noParticipantsPass);
                _noParticipantsAction = (noParticipantsPass ? NoParticipantsAction.Pass : NoParticipantsAction.Pend);
            }
            else
            {
                seg.ReadIEnum<NoParticipantsAction>(ref _noParticipantsAction);
            }

            seg.Read(ref _jumpIfProcessed);
            seg.Read(ref _condition);

            seg.Read(ref hasTimeoutRule);
            seg.Read(ref hasInitCreateRecordSet);
            seg.Read(ref _jumpIfSameOwnerWithInitiator);
            seg.Read(ref _jumpIfSameOwnerWithPrevStep);
            seg.Read(ref hasRules);
            seg.Read(ref _relatiedSprite);

            // Each read is passed the instance returned by its getter, which is created first when
            // the field is null.
            pkg.Read(Participants);
            pkg.Read(ParticipantPolicy);
            pkg.Read(ControlDataSet);
            // When a flag is false the matching object is not read and keeps what the property
            // already held, or an empty instance on first access.
            if (hasTimeoutRule) pkg.Read(TimeoutRule);
            if (hasInitCreateRecordSet) pkg.Read(InitCreateRecordSet);
            if (hasRules) pkg.Read(Rules);            
        }
        #endregion
    }
}
