/*
 * An enum with a single value, Process, which is therefore 0.
 */
namespace BPM.Client.Security
{
    public enum SecurityResType
    {
        Process
    }
}
