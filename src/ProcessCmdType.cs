namespace BPM.Client
{
    /// <summary>
    /// Process requests sent as a PackageType; their numbers lie above PackageType's.
    /// </summary>
    public enum ProcessCmdType
    {
        GetMobileFormSetting = 1001,
        SaveMobileFormSetting = 1002
    }
}
