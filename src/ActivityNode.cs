/*
 * Describes a human-handled activity step: who takes part, what happens when no participant is
 * found, three auto-advance flags and a timeout rule. The data is serialized in two ways: the
 * data-contract and JSON attributes on the properties, and the Write/Read pair, which must keep
 * the same field order. Write runs the base type's output first. It then writes a version-2
 * segment of scalar fields, followed by the three child objects. Read reverses those steps and
 * also accepts older segments that store a bool in the first slot.
 */
using System;

namespace BPM.Client
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ActivityNode : HumanProcessNode
    {
        public ActivityNode()
            : base(NodePermision.Read | NodePermision.Write | NodePermision.Erase, FlowElementType.Activity)
        {
        }

        private TimeoutRule _timeoutRule;
        private ParticipantCollection _participants = null;
        private ParticipantPolicy _participantPolicy = null;
        private NoParticipantsAction _noParticipantsAction = NoParticipantsAction.Exception;
        private bool _jumpIfSameOwnerWithPrevStep = false;
        private bool _jumpIfProcessed = false;
        private bool _jumpIfSameOwnerWithInitiator = false;

        /// <summary>
        /// This is the only system link type the node reports through SupportedSystemLinkTypes. The
        /// array is static and shared, so changing its contents affects every ActivityNode.
        /// </summary>
        internal static SystemLinkType[] _supportedSystemLinkTypes = new SystemLinkType[]
		{
			SystemLinkType.CustomerAhead,
		};

        protected override SystemLinkType[] SupportedSystemLinkTypes
        {
            get
            {
                return _supportedSystemLinkTypes;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ParticipantCollection Participants
        {
            get
            {
                // Lazy creation means the getter never returns null, so Write and Read can pass
                // Participants directly. Setting it to null only makes the next get create an
                // empty collection.
                if (_participants == null)
                    _participants = new ParticipantCollection();
                return _participants;
            }
            set
            {
                _participants = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ParticipantPolicy ParticipantPolicy
        {
            get
            {
                if (_participantPolicy == null)
                    _participantPolicy = new ParticipantPolicy();
                return _participantPolicy;
            }
            set
            {
                _participantPolicy = value;
            }
        }

        /// <summary>
        /// 无参与者(人员、子公司(M)、角色、工作岗位、部门、公司)时的操作，默认为抛出异常
        /// 执行流程
        /// 当没有参与者时，可以选择无条件执行流程或者抛出异常
        /// return 无参与者时执行流程返回的值
        /// NoParticipantsAction.Exception 抛出异常
        /// NoParticipantsAction.Run 执行
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public NoParticipantsAction NoParticipantsAction
        {
            get { return this._noParticipantsAction; }
            set { this._noParticipantsAction = value; }
        }

        /// <summary>
        /// 如果当前步骤和上级环节处理人员是同一个人，流程直接流转到下一步。
        /// 如果在处理视图点击抄送等非发送步骤按钮，并不会立即处理之后的步骤
        /// 例如：A步骤->B步骤->C步骤，如果勾选该属性并且A步骤和B步骤为同一个人，则流程直接由B步骤流转到C步骤
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool JumpIfSameOwnerWithPrevStep
        {
            set { this._jumpIfSameOwnerWithPrevStep = value; }
            get { return this._jumpIfSameOwnerWithPrevStep; }
        }

        /// <summary>
        /// 如果当前步骤和历史的某个步骤处理人员是同一个人，流程直接流转到下一步
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool JumpIfProcessed
        {
            set { this._jumpIfProcessed = value; }
            get { return this._jumpIfProcessed; }
        }

        /// <summary>
        /// 如果当前步骤和发起人处理人员是同一个人，流程直接流转到下一步
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool JumpIfSameOwnerWithInitiator
        {
            set { this._jumpIfSameOwnerWithInitiator = value; }
            get { return this._jumpIfSameOwnerWithInitiator; }
        }

        /// <summary>
        /// 超时时限
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TimeoutRule TimeoutRule
        {
            get
            {
                if (_timeoutRule == null)
                    _timeoutRule = new TimeoutRule();
                return _timeoutRule;
            }
            set
            {
                _timeoutRule = value;
            }
        }

        public override void Write(Package pkg)
        {
            base.Write(pkg);
            // Segment Version 2
            pkg.BeginSegment(2);

            // The segment is opened with version 2, which tells Read that this first field is the
            // NoParticipantsAction enum rather than the older bool.
            pkg.WriteIEnum(_noParticipantsAction);
            pkg.Write(_jumpIfProcessed);
            // Fills the hasTimeoutRule slot that Read checks. Writing true here matches the
            // unconditional pkg.Write(TimeoutRule) below, so Read always consumes a timeout rule
            // from data written by this method.
            pkg.Write(true);
            pkg.Write(_jumpIfSameOwnerWithInitiator);
            pkg.Write(_jumpIfSameOwnerWithPrevStep);
            pkg.EndSegment();

            // These three objects are written after EndSegment and through the lazy getters, so
            // null fields go out as empty objects. Read expects them in this same order.
            pkg.Write(Participants);
            pkg.Write(ParticipantPolicy);
            pkg.Write(TimeoutRule);
        }

        public override void Read(Package pkg)
        {
            base.Read(pkg);
            bool hasTimeoutRule = false;
            Segment s = pkg.ReadSegment();
            if (s.Version < 2)
            {
                // Segments below version 2 stored a bool here. A stored true maps to Run and a
                // stored false maps to Exception.
                bool runWhenNoParticipants = false;
                s.Read(ref runWhenNoParticipants);
                if(runWhenNoParticipants)
                    _noParticipantsAction = NoParticipantsAction.Run;
                else
                    _noParticipantsAction = NoParticipantsAction.Exception;
            }
            else
            {
                s.ReadIEnum<NoParticipantsAction>(ref _noParticipantsAction);
            }
            
            // The remaining scalar fields follow in the same order in both versions. Reordering
            // them here or in Write would put every later value into the wrong field.
            s.Read(ref _jumpIfProcessed);
            s.Read(ref hasTimeoutRule);
            s.Read(ref _jumpIfSameOwnerWithInitiator);
            s.Read(ref _jumpIfSameOwnerWithPrevStep);

            // Reads into the objects returned by the lazy getters, which creates them first if
            // they are null.
            pkg.Read(Participants);
            pkg.Read(ParticipantPolicy);

            // When the flag is false, no TimeoutRule data follows, and _timeoutRule keeps its
            // current value.
            if (hasTimeoutRule == true)
                pkg.Read(TimeoutRule);
        }
    }
}
