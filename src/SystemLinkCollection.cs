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
            foreach (SystemLink link in this)
            {
                if (link.LinkType == linkType) return link;
            }
            return null;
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
            for (int i = Count - 1; i >= 0; i--)
            {
                SystemLink link = this[i];
                // A later link of a type already there goes; the first of each type stays.
                if (supportedTypes == null || Array.IndexOf(supportedTypes, link.LinkType) < 0 || IndexOf(TryGetItem(link.LinkType)) < i)
                    RemoveAt(i);
            }
        }
    }
}
