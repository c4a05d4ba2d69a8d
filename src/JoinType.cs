namespace BPM.Client
{
    /// <summary>
    /// AtLeastAWorksheetOver is the only member, so it is also the default, zero.
    /// </summary>
    public enum JoinType
    {
        AtLeastAWorksheetOver
    }
}
