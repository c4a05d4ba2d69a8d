/*
 * Flags enum for step process permissions; it declares no named values.
 */
namespace BPM.Client
{
    [System.Flags]
    public enum StepProcessPermision
    {

    }
}
