namespace BPM.Client
{
    /// <summary>
    /// A member's supervisor: the supervising member's full name.
    /// </summary>
    public class Supervisor : MemberLink
    {
    }

    public class SupervisorCollection : PackableList<Supervisor>
    {
    }
}
