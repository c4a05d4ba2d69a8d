/*
 * Fetches a draft by its GUID from the server and fills this instance from the reply.
 */
namespace BPM.Client
{
	public class BPMDraft : _BPMDraft
	{
		#region // client code

		public void Open(BPMConnection cn, System.Guid draftGuid)
		{
			Package requestPackage = new Package(PackageType.DraftGet ,draftGuid);
			requestPackage.Send(cn);
			Package answer = Package.Receive(cn);
			answer.Read(this);
		}
		#endregion
	}
}
