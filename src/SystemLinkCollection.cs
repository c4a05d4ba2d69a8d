using System;

namespace BPM.Client
{
    /// <summary>
    /// A human step's system links, at most one of each SystemLinkType.
    /// </summary>
    public class SystemLinkCollection : PackableList<SystemLink>
    {
        protected override string GetKey(SystemLink value)
        {
            return value.LinkType.ToString();
        }

        private SystemLink TryGetItem(SystemLinkType linkType)
        {
            return Find(link => link.LinkType == linkType);
        }

        /// <summary>
        /// Builds links from an older package's permission: each link type that isn't there yet
        /// is added with that permission. Links already there stay as they are.
        /// </summary>
        public void Append(NodePermision permision)
        {
            foreach (SystemLinkType linkType in Enum.GetValues(typeof(SystemLinkType)))
            {
                if (TryGetItem(linkType) == null)
                    Add(new SystemLink(linkType, permision));
            }
        }

        /// <summary>
        /// Keeps only the link types the node supports (none when null), one link each.
        /// </summary>
        public void Regular(SystemLinkType[] supportedTypes)
        {
            SystemLinkType[] supported = supportedTypes ?? new SystemLinkType[0];
            for (int i = Count - 1; i >= 0; i--)
            {
                SystemLink link = this[i];
                if (Array.IndexOf(supported, link.LinkType) < 0 || FindIndex(l => l.LinkType == link.LinkType) < i)
                    RemoveAt(i);
            }
        }
    }
}
