namespace BPM.Client.Security
{
    /// <summary>
    /// A resource's access control list, as SecurityManager reads and saves it.
    /// </summary>
    public class ACL : URACL
    {
    }
}
