/*
 * Presents the local server as a file store. The constructor tags the base with
 * ServerType.IsLocal, each IFileStoreServer member forwards to the matching ExtServer method, and
 * ToString returns a localized display name.
 */
using BPM.Server;
using BPM.Runtime;
using BPM.Resources;

namespace BPM.Client
{
    public class LocalServer : ExtServer, IFileStoreServer
	{
		#region Constructors

		public LocalServer()
            : base(ServerType.IsLocal)
		{
		}

		#endregion

		#region IFileStoreServer Members

		/// <summary>
		/// Explicit implementation makes these members callable through an IFileStoreServer
		/// reference.
		/// </summary>
		string IFileStoreServer.CombineDriver(string path, string driverDisplayName)
		{
			return base.CombineDriver(path, driverDisplayName);
		}

		string IFileStoreServer.CombineParentFolder(string path, string parentFolder)
		{
			return base.CombineParentFolder(path, parentFolder);
		}

		BPMObjectNameCollection IFileStoreServer.GetDrivers(BPMConnection cn)
		{
			return base.GetDrivers(cn);
		}

		BPMObjectNameCollection IFileStoreServer.GetFolders(BPMConnection cn, string path)
		{
			return base.GetFolders(cn, path);
		}

		#endregion

		public override string ToString()
		{
			UIStrings strings = new UIStrings();
			return strings["LocalServer"];
		}
	}
}
