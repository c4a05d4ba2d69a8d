/*
 * An enum with a single value, None, which is therefore 0.
 */
namespace BPM.Client
{
    public enum PathSplitType
    {
        None
    }
}
