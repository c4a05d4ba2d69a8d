/*
 * Asks the server to raise a table's version by a given increment.
 */
namespace BPM.Client
{
	public class TableVersionManager
	{
		#region // Client code generator

		// Sends a TableVersionIncrease request for the table.
		public static void IncreaseTableVersion(BPMConnection cn, string tableName,int increment)
		{
			Package requestPackage = new Package(PackageType.TableVersionIncrease, tableName, increment);
			requestPackage.Send(cn);
			// The reply is awaited but its content is ignored.
			Package.Receive(cn);
		}
		#endregion
	}
}
