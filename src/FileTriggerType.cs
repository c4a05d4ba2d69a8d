/*
 * Declares FileTriggerType, whose only member Time has value zero.
 */
namespace BPM.Client
{
    public enum FileTriggerType
    {
        Time
    }
}
