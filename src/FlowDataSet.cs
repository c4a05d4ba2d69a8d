namespace BPM.Client
{
    /// <summary>
    /// The data a step, trigger or adapter works on: tables, each with its columns.
    /// </summary>
    public class FlowDataSet : BPMObject
    {
        private FlowDataTableCollection _tables;

        public FlowDataTableCollection Tables
        {
            get
            {
                if (_tables == null)
                    _tables = new FlowDataTableCollection();
                return _tables;
            }
            set { _tables = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.Write(Tables);
        }

        public override void Read(Package pkg)
        {
            Tables.Clear();
            pkg.Read(Tables);
        }
    }
}
