/*
 * Long-backed bit flags combined with OR, so Read plus Write is 3; pack it with WriteLEnum.
 */
namespace BPM.Client
{
    [System.Flags]
    public enum NodePermision : long
    {
        None = 0,
        Read = 1,
        Write = 2,
        Erase = 4,
        ReadForm = 8,
        Edit = 16,
        Check = 32,
        ManageAttachments = 64,
        Attach = 128
    }
}
