/*
 * Link types a human step offers; SystemLinkCollection.Append adds one per value.
 */
namespace BPM.Client
{
    public enum SystemLinkType
    {
        CustomerAhead,
        FlowEnd
    }
}
