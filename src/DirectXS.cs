namespace BPM.Client
{
    /// <summary>
    /// A member's direct report: the reporting member's full name.
    /// </summary>
    public class DirectXS : MemberLink
    {
    }

    public class DirectXSCollection : PackableList<DirectXS>
    {
    }
}
