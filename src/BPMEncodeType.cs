/*
 * Declares BPMEncodeType, whose only member is UTF8, with value zero.
 */
namespace BPM.Client
{
    public enum BPMEncodeType
    {
        UTF8
    }
}
