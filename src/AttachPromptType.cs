/*
 * Declares AttachPromptType, an enum with no named members.
 */
namespace BPM.Client
{
    public enum AttachPromptType
    {

    }
}
