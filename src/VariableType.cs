namespace BPM.Client
{
    /// <summary>
    /// DynaCode: a variable holding &lt;% %&gt; code; String: plain text, such as an account.
    /// </summary>
    public enum VariableType
    {
        String,
        DynaCode
    }
}
