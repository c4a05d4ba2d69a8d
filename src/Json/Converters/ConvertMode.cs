namespace BPM.Client.Json.Converters
{
    /// <summary>
    /// Both: the converter writes and reads every field but the skipped ones.
    /// </summary>
    public enum ConvertMode
    {
        Both
    }
}
