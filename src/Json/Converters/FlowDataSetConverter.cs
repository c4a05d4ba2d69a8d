/*
 * Converts a FlowDataSet to JSON as an array of tables and back again. Each table object carries
 * the chosen table fields plus a Columns array, and each column object carries the chosen column
 * fields. Both directions copy public properties by name through reflection, over the same field
 * lists. Those lists always start with DataSourceName and TableName for a table and ColumnName for
 * a column. The constructor then appends either names given as text, or every known field except
 * the skipped ones.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BPM.Client.Json.Converters
{
    /// <summary>
    /// Writes a FlowDataSet as an array of tables, each with its columns. A table always has its
    /// DataSourceName and TableName, a column its ColumnName; the other fields are the ones the
    /// constructor picks: two name lists (table fields, column fields), or a mode and the fields
    /// to skip. Reading takes back the same fields.
    /// </summary>
    public class FlowDataSetConverter : JsonConverter
    {
        /// <summary>
        /// The known optional fields, in the order the skip-based constructor appends them.
        /// </summary>
        private static readonly string[] TableFields = { "AllowAddRecord", "Filter", "MapTo", "CreateRecordType" };
        private static readonly string[] ColumnFields = { "DataType", "DefaultValue", "SaveValue", "AllowRead", "AllowWrite", "ShowSpoor", "AllowExport", "MapTo" };

        private readonly List<string> _tableFields = new List<string> { "DataSourceName", "TableName" };
        private readonly List<string> _columnFields = new List<string> { "ColumnName" };

        /// <summary>
        /// The field names are comma-separated and not trimmed, so "Filter, MapTo" asks for "
        /// MapTo", and Property throws on it.
        /// </summary>
        public FlowDataSetConverter(string tableFields, string columnFields)
        {
            _tableFields.AddRange(Split(tableFields));
            _columnFields.AddRange(Split(columnFields));
        }

        /// <summary>
        /// Only Filter can be skipped for tables; only DefaultValue and DataType for columns. With
        /// DefaultValue|DataType (5), columns carry ColumnName, SaveValue, AllowRead, AllowWrite,
        /// ShowSpoor, AllowExport and MapTo.
        /// </summary>
        public FlowDataSetConverter(ConvertMode mode, FlowDataSetSkipFields skipFields)
        {
            foreach (string field in TableFields)
            {
                if (field != "Filter" || (skipFields & FlowDataSetSkipFields.FilterValue) == 0)
                    _tableFields.Add(field);
            }
            foreach (string field in ColumnFields)
            {
                if (field == "DefaultValue" && (skipFields & FlowDataSetSkipFields.DefaultValue) != 0)
                    continue;
                if (field == "DataType" && (skipFields & FlowDataSetSkipFields.DataType) != 0)
                    continue;
                _columnFields.Add(field);
            }
        }

        private static string[] Split(string fields)
        {
            // A null list adds no fields beyond the fixed ones.
            if (fields == null)
                return new string[0];
            return fields.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(FlowDataSet);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JArray tables = new JArray();
            foreach (FlowDataTable table in ((FlowDataSet)value).Tables)
            {
                JObject jTable = ToJson(table, _tableFields);
                JArray columns = new JArray();
                foreach (FlowDataColumn column in table.Columns)
                    columns.Add(ToJson(column, _columnFields));
                // Columns is set after the table's own fields, so it comes last in each table
                // object.
                jTable["Columns"] = columns;
                tables.Add(jTable);
            }
            tables.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            FlowDataSet dataSet = new FlowDataSet();
            // A JSON null gives an empty data set, not null.
            if (reader.TokenType == JsonToken.Null)
                return dataSet;
            // Each array element is cast to JObject, so an element that is not an object throws.
            foreach (JObject jTable in JArray.Load(reader))
            {
                FlowDataTable table = new FlowDataTable();
                FromJson(jTable, table, _tableFields);
                // A table with no Columns key, or one that is not an array, is kept with no
                // columns.
                JArray columns = jTable["Columns"] as JArray;
                if (columns != null)
                {
                    foreach (JObject jColumn in columns)
                    {
                        FlowDataColumn column = new FlowDataColumn();
                        FromJson(jColumn, column, _columnFields);
                        table.Columns.Add(column);
                    }
                }
                dataSet.Tables.Add(table);
            }
            return dataSet;
        }

        private static JObject ToJson(object obj, List<string> fields)
        {
            JObject json = new JObject();
            foreach (string field in fields)
            {
                object fieldValue = Property(obj, field).GetValue(obj, null);
                // A null property becomes a JSON null; any other value is converted by
                // JToken.FromObject.
                json[field] = fieldValue == null ? JValue.CreateNull() : JToken.FromObject(fieldValue);
            }
            return json;
        }

        private static void FromJson(JObject json, object obj, List<string> fields)
        {
            foreach (string field in fields)
            {
                JToken token = json[field];
                // A field missing from the JSON keeps the new object's default value.
                if (token == null)
                    continue;
                PropertyInfo property = Property(obj, field);
                property.SetValue(obj, token.ToObject(property.PropertyType), null);
            }
        }

        private static PropertyInfo Property(object obj, string field)
        {
            // Write and read both look properties up by exact public name, and an unknown name
            // fails with the type and field in the message.
            PropertyInfo property = obj.GetType().GetProperty(field);
            if (property == null)
                throw new JsonSerializationException(obj.GetType().Name + " has no field " + field + ".");
            return property;
        }
    }
}
