/*
 * Defines a task rule that carries a process definition and a list of delegators, and serializes
 * both after the base TaskRule state. Write and Read must stay mirror images: base data, an empty
 * segment, ProcessDefine, then Delegators. The ProcessDefine and Delegators getters create their
 * objects when the field is null, even after null has been assigned, so reading, formatting and
 * serializing through them never meets a null object.
 */
using System.Runtime.Serialization;

using BPM.Resources;

namespace BPM.Client
{
    /// <summary>
    /// 通知类办事规则
    /// </summary>
    [DataContract]
    public class AssistantRule : TaskRule, ITaskRuleProcess, ITaskRuleDelegators
    {
        #region fields
        private TaskRuleProcessDefine _processDefine;
        private ParticipantCollection _delegators;
        public const string AssistantRuleTypeName = "AssistantRule";
        #endregion

        #region IPackable 接口实现
        /// <summary>
        /// Base fields go first, then a segment with nothing in it, then the two members. Read
        /// consumes them in exactly this order, so a new field added here has to be added at the
        /// same position there.
        /// </summary>
        public override void Write(Package pkg)
        {
            base.Write(pkg);
            pkg.BeginSegment();
            pkg.EndSegment();
            pkg.Write(ProcessDefine);
            pkg.Write(Delegators);
        }

        /// <summary>
        /// ReadSegment consumes the empty segment that Write emits. The two members are then read
        /// into the objects the getters supply, not into new ones.
        /// </summary>
        public override void Read(Package pkg)
        {
            // 先 Base，再子类
            base.Read(pkg);
            pkg.ReadSegment();
            pkg.Read(ProcessDefine);
            pkg.Read(Delegators);
        }
        #endregion

        #region ---------Properties------------
        public override string RuleTypeName { get { return AssistantRuleTypeName; } }

        public override string RuleTypeDesc
        {
            // A new UIStrings is created on every call and looked up by key, so the text comes
            // from the resource table.
            get { return new UIStrings()["AssistantRule.RuleTypeDesc"]; }
        }
        #endregion

        #region 序列化Ruled TaskRule后显示的结果字符串
        /// <summary>
        /// 序列化Rule后显示的结果字符串（用于列表中的简短描述）
        /// </summary>
        /// <returns></returns>
        public override string ToStringTitle()
        {
            // The resource text is a format pattern that receives ProcessDefine.ToString() as its
            // only argument.
            return string.Format(new UIStrings()["AssistantRule.StringTitle"], ProcessDefine.ToString());
        }

        /// <summary>
        /// （仿照Rtx上的办事规则简单描述）序列化Rule后书写为指定Html内容。
        /// </summary>
        /// <returns></returns>
        public override string ToStringHTML(BPMConnection cn)
        {
            // The process text is the first format argument and the delegators' text, rendered
            // through the connection, is the second.
            return string.Format(new UIStrings()["AssistantRule.StringHTML"],
                ProcessDefine.ToString(), Delegators.ToStringTaskRule(cn));
        }
        #endregion

        #region 规则明细属性定义
        [DataMember(Order = 100)]
        public TaskRuleProcessDefine ProcessDefine
        {
            get
            {
                if (_processDefine == null)
                    _processDefine = new TaskRuleProcessDefine();
                return _processDefine;
            }
            set { _processDefine = value; }
        }

        /// <summary>
        /// 代理人列表 1.1版本后修改为可以支持多代理人
        /// </summary>
        [DataMember(Order = 101)]
        public ParticipantCollection Delegators
        {
            get
            {
                if (_delegators == null)
                    _delegators = new ParticipantCollection();
                return _delegators;
            }
            set { _delegators = value; }
        }
        #endregion
    }
}
