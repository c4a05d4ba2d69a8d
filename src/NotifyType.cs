/*
 * An enum with a single value, SNS, which is therefore 0.
 */
namespace BPM.Client
{
    public enum NotifyType
    {
        SNS
    }
}
