/*
 * An enum with a single value, Uknown, which is therefore 0.
 */
namespace BPM
{
    public enum ParticipantType
    {
        Uknown
    }
}
