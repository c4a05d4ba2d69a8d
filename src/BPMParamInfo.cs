namespace BPM.Client
{
    /// <summary>
    /// A parameter of a plugin node's method, by name.
    /// </summary>
    public class BPMParamInfo : NamedObject
    {
    }

    public class BPMParamInfoCollection : PackableList<BPMParamInfo>
    {
    }
}
