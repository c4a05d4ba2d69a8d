namespace BPM.Client
{
    public static class CommonFunc
    {
        /// <summary>
        /// A variable's value is dynamic code when it holds a &lt;% %&gt; block, as AspxBlock text
        /// does; otherwise it is a plain string, such as an account.
        /// </summary>
        public static VariableType GetVarTypeExt(string value)
        {
            if (value != null && value.Contains("<%"))
                return VariableType.DynaCode;
            return VariableType.String;
        }
    }
}
