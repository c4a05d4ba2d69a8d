/*
 * An enum with a single value, ProcEnd, which is therefore 0.
 */
namespace BPM.Client
{
    public enum ProcessEndType
    {
        ProcEnd
    }
}
