using System.Collections.Generic;

namespace BPM.Client
{
    /// <summary>
    /// The list the library's collections derive from. GetKey names an item's key.
    /// </summary>
    public class BPMList<T> : List<T>
    {
        protected virtual string GetKey(T value)
        {
            return value == null ? string.Empty : value.ToString();
        }
    }
}
