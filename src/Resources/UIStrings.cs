using System.Resources;

namespace BPM.Resources
{
    /// <summary>
    /// The library's display texts, read from the UIStrings resource inside the assembly.
    /// </summary>
    public class UIStrings
    {
        private static readonly ResourceManager _resources =
            new ResourceManager("BPM.Resources.UIStrings", typeof(UIStrings).Assembly);

        public string this[string key]
        {
            get { return _resources.GetString(key); }
        }
    }
}
