/*
 * An int-backed enum whose four values are numbered 0 to 3 in the order listed.
 */
namespace BPM.Client
{
    public enum NoParticipantsAction
    {
        Exception,
        Run,
        Pass,
        Pend
    }
}
