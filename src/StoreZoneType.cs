/*
 * Store zone kinds; Process is the only value and equals zero.
 */
namespace BPM.Client
{
    public enum StoreZoneType
    {
        Process
    }
}
