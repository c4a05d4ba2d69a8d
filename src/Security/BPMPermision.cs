namespace BPM.Client.Security
{
    /// <summary>
    /// A permission checked by name against an ACL's entries.
    /// </summary>
    public enum BPMPermision
    {
        Read,
        Write
    }
}
