namespace BPM.Client.Json.Converters
{
    /// <summary>
    /// Fields a FlowDataSetConverter leaves out: column DefaultValue, table Filter, column DataType.
    /// </summary>
    [System.Flags]
    public enum FlowDataSetSkipFields
    {
        DefaultValue = 1,
        FilterValue = 2,
        DataType = 4
    }
}
