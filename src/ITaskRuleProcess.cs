namespace BPM.Client
{
    /// <summary>
    /// A task rule that applies to one process.
    /// </summary>
    public interface ITaskRuleProcess
    {
        TaskRuleProcessDefine ProcessDefine { get; set; }
    }
}
