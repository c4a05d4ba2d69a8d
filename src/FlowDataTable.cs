/*
 * Holds one table of a data set: its data source and table name, whether records may be added, a
 * filter, a mapping, a record-creation type, and its columns. Write packs the six scalar fields
 * into one segment and then writes the column list after it, outside that segment. Read takes the
 * segment first and the list second, in the same order.
 */
namespace BPM.Client
{
    /// <summary>
    /// A table of a data set, named by its data source and table name, with its columns.
    /// </summary>
    public class FlowDataTable : BPMObject
    {
        private string _dataSourceName;
        private string _tableName;
        private bool _allowAddRecord;
        private string _filter;
        private string _mapTo;
        private string _createRecordType;
        private FlowDataColumnCollection _columns;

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

        public bool AllowAddRecord
        {
            get { return _allowAddRecord; }
            set { _allowAddRecord = value; }
        }

        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        public string MapTo
        {
            get { return _mapTo; }
            set { _mapTo = value; }
        }

        public string CreateRecordType
        {
            get { return _createRecordType; }
            set { _createRecordType = value; }
        }

        public FlowDataColumnCollection Columns
        {
            get
            {
                // The getter never returns null: a missing or null-assigned list is replaced by a
                // new empty one on the next read.
                if (_columns == null)
                    _columns = new FlowDataColumnCollection();
                return _columns;
            }
            set { _columns = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_dataSourceName);
            pkg.Write(_tableName);
            pkg.Write(_allowAddRecord);
            pkg.Write(_filter);
            pkg.Write(_mapTo);
            pkg.Write(_createRecordType);
            // The segment is closed before the columns go out, so the columns follow as a separate
            // list rather than inside the table's segment.
            pkg.EndSegment();
            pkg.Write(Columns);
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _dataSourceName);
            seg.Read(ref _tableName);
            seg.Read(ref _allowAddRecord);
            seg.Read(ref _filter);
            seg.Read(ref _mapTo);
            seg.Read(ref _createRecordType);
            // pkg.Read fills the existing list, so clearing first leaves only the columns read
            // from the package.
            Columns.Clear();
            pkg.Read(Columns);
        }
    }

    public class FlowDataTableCollection : PackableList<FlowDataTable>
    {
    }
}
