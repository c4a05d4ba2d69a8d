/*
 * An enum with a single value, FlowVar, which is therefore 0.
 */
namespace BPM
{
    public enum ParticipantSpecifiedType
    {
        FlowVar
    }
}
