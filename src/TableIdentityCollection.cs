/*
 * Packable list of TableIdentity items; an Add overload builds one from data source and table
 * names.
 */
namespace BPM.Client
{
    public class TableIdentityCollection : PackableList<TableIdentity>
    {
        public void Add(string dataSource, string table)
        {
            TableIdentity identity = new TableIdentity();
            identity.DataSourceName = dataSource;
            identity.TableName = table;
            Add(identity);
        }
    }
}
