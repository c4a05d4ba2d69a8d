/*
 * Holds one column of a data-set table: its name, data type, default and saved values, four
 * permission flags and a mapping. It packs all nine into a single segment. Read takes the values
 * back by position from what Write produced, so both methods must keep the same fields in the same
 * order. FlowDataSetConverter finds these properties by name through reflection, so renaming one
 * breaks the names listed there.
 */
namespace BPM.Client
{
    /// <summary>
    /// A column of a data set's table and what a step may do with it.
    /// </summary>
    public class FlowDataColumn : BPMObject
    {
        private string _columnName;
        private string _dataType;
        private string _defaultValue;
        private string _saveValue;
        private bool _allowRead;
        private bool _allowWrite;
        private bool _showSpoor;
        private bool _allowExport;
        private string _mapTo;

        public string ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }

        public string DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        public string SaveValue
        {
            get { return _saveValue; }
            set { _saveValue = value; }
        }

        public bool AllowRead
        {
            get { return _allowRead; }
            set { _allowRead = value; }
        }

        public bool AllowWrite
        {
            get { return _allowWrite; }
            set { _allowWrite = value; }
        }

        public bool ShowSpoor
        {
            get { return _showSpoor; }
            set { _showSpoor = value; }
        }

        public bool AllowExport
        {
            get { return _allowExport; }
            set { _allowExport = value; }
        }

        public string MapTo
        {
            get { return _mapTo; }
            set { _mapTo = value; }
        }

        /// <summary>
        /// One segment holds all nine values; a new field must go here and in Read at the same
        /// position, or every later value is read into the wrong field.
        /// </summary>
        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_columnName);
            pkg.Write(_dataType);
            pkg.Write(_defaultValue);
            pkg.Write(_saveValue);
            pkg.Write(_allowRead);
            pkg.Write(_allowWrite);
            pkg.Write(_showSpoor);
            pkg.Write(_allowExport);
            pkg.Write(_mapTo);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            // Each Read fills the field with the next value in the segment, in the order Write
            // used.
            seg.Read(ref _columnName);
            seg.Read(ref _dataType);
            seg.Read(ref _defaultValue);
            seg.Read(ref _saveValue);
            seg.Read(ref _allowRead);
            seg.Read(ref _allowWrite);
            seg.Read(ref _showSpoor);
            seg.Read(ref _allowExport);
            seg.Read(ref _mapTo);
        }
    }

    /// <summary>
    /// The list type FlowDataTable.Columns holds, created on first access by that getter.
    /// </summary>
    public class FlowDataColumnCollection : PackableList<FlowDataColumn>
    {
    }
}
