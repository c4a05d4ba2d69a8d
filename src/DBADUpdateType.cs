/*
 * Declares DBADUpdateType, whose only member OnlyUpdateRecord has value zero.
 */
namespace BPM.Client
{
    public enum DBADUpdateType
    {
        OnlyUpdateRecord
    }
}
