namespace BPM.Client
{
    /// <summary>
    /// A task rule that hands tasks to delegators.
    /// </summary>
    public interface ITaskRuleDelegators
    {
        ParticipantCollection Delegators { get; set; }
    }
}
