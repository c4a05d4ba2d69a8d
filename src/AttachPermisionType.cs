/*
 * Attachment permissions as bit flags, combinable because each value is one bit.
 */
namespace BPM.Client
{
    [System.Flags]
    public enum AttachPermisionType
    {
        Download = 1,
        Preview = 2,
        Print = 4,
        AttachCategory = 8
    }
}
