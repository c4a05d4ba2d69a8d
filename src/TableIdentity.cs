/*
 * Names a table by its data source and table name, and packs both strings into one segment that
 * Read takes back in the same order.
 */
namespace BPM.Client
{
    /// <summary>
    /// A table named by its data source and table name.
    /// </summary>
    public class TableIdentity : BPMObject
    {
        private string _dataSourceName;
        private string _tableName;

        public string DataSourceName
        {
            get { return _dataSourceName; }
            set { _dataSourceName = value; }
        }

        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_dataSourceName);
            pkg.Write(_tableName);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            // The fields come back in Write's order, data source first and then table name, so a
            // change to the order must be made in both methods.
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _dataSourceName);
            seg.Read(ref _tableName);
        }
    }
}
