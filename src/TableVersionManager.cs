namespace BPM.Client
{
	public class TableVersionManager
	{
		#region // Client code generator

		//  ћетод дл€ вызова пакета збора TableVersionIncrease
		public static void IncreaseTableVersion(BPMConnection cn, string tableName,int increment)
		{
			Package requestPackage = new Package(PackageType.TableVersionIncrease, tableName, increment);
			requestPackage.Send(cn);
			// Waits for the server's answer before returning; its contents are not read.
			Package answer = Package.Receive(cn);
		}
		#endregion
	}
}
