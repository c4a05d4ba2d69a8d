namespace BPM.Client
{
    /// <summary>
    /// A user's properties, by name, as the self-service settings list them.
    /// </summary>
    public enum UserProperty
    {
        Account,
        DisplayName
    }
}
