namespace BPM.Client
{
    /// <summary>
    /// A rule for handling a user's tasks. Each kind names itself and describes itself for lists
    /// and pages.
    /// </summary>
    public abstract class TaskRule : BPMObject
    {
        public abstract string RuleTypeName { get; }

        public abstract string RuleTypeDesc { get; }

        public abstract string ToStringTitle();

        public abstract string ToStringHTML(BPMConnection cn);
    }
}
