/*
 * Checks the Json.NET form of processes and nodes. Each node kind writes its data sets with its
 * own set and order of property names, and a node read back writes the same JSON again. The tests
 * also cover the Version string form and that participants and org objects keep their identity
 * fields. A node with no sprite set builds a default one from its position, colour and font.
 */
using System;
using System.Drawing;
using System.Linq;
using BPM.Client;
using BPM.Client.Json.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BPM.Client.Tests
{
    public class JsonTests
    {
        /// <summary>
        /// Returns property names in document order, so the Equal checks below also fix the order
        /// in which properties are written.
        /// </summary>
        private static string[] Names(JToken obj)
        {
            return ((JObject)obj).Properties().Select(p => p.Name).ToArray();
        }

        [Fact]
        public void ProcessSerializesThroughItsConvertersAndEachConverterReadsBackWhatItWrote()
        {
            BPMProcess process = new BPMProcess { Name = "Leave" };
            process.Nodes.Add(new ActivityNode { Name = "Approve", ControlDataSet = ProcessFileTests.DataSet("Order", "Item"), InitCreateRecordSet = ProcessFileTests.DataSet("Log", "At") });
            process.Nodes.Add(new DBAdapterNode { Name = "Save", ExportDataSet = ProcessFileTests.DataSet("Order", "Item") });
            process.Nodes.Add(new FileTriggerNode { Name = "Watch", XmlDataSet = ProcessFileTests.DataSet("Order", "Item") });
            process.Nodes.Add(new XMLAdapterNode { Name = "Xml", ExportDataSet = ProcessFileTests.DataSet("Order", "Item") });

            JObject json = JObject.Parse(JsonConvert.SerializeObject(process));
            // The version is written as the string "1.0", the form YZVersionConverter reads back
            // below.
            Assert.Equal("1.0", (string)json["Version"]);
            JToken approve = json["Nodes"][0];
            // A flags enum is written as an array of the names of its set flags, not as a number.
            Assert.Equal(new[] { "Read", "Write", "Erase" }, approve["Permision"].Values<string>());
            // The same data set is written with a different property list depending on the node
            // kind and the property holding it. Each check below therefore fixes a separate shape.
            Assert.Equal(new[] { "DataSourceName", "TableName", "AllowAddRecord", "Filter", "MapTo", "Columns" }, Names(approve["ControlDataSet"][0]));
            Assert.Equal(new[] { "ColumnName", "DefaultValue", "SaveValue", "AllowRead", "AllowWrite", "ShowSpoor" }, Names(approve["ControlDataSet"][0]["Columns"][0]));
            Assert.Equal(new[] { "DataSourceName", "TableName", "CreateRecordType", "Columns" }, Names(approve["InitCreateRecordSet"][0]));
            Assert.Equal(new[] { "ColumnName", "DefaultValue" }, Names(approve["InitCreateRecordSet"][0]["Columns"][0]));
            JToken export = json["Nodes"][1]["ExportDataSet"][0];
            Assert.Equal(new[] { "DataSourceName", "TableName", "AllowAddRecord", "MapTo", "CreateRecordType", "Columns" }, Names(export));
            Assert.Equal(new[] { "ColumnName", "DataType", "SaveValue", "AllowRead", "AllowWrite", "ShowSpoor", "AllowExport", "MapTo" }, Names(export["Columns"][0]));
            Assert.Equal(new[] { "ColumnName", "DefaultValue", "SaveValue", "AllowRead", "AllowWrite", "ShowSpoor", "AllowExport", "MapTo" }, Names(json["Nodes"][2]["XmlDataSet"][0]["Columns"][0]));
            Assert.Equal(new[] { "DataSourceName", "TableName", "Columns" }, Names(json["Nodes"][3]["ExportDataSet"][0]));
            Assert.Equal(new[] { "ColumnName", "DataType", "DefaultValue", "AllowExport", "MapTo" }, Names(json["Nodes"][3]["ExportDataSet"][0]["Columns"][0]));
            Assert.True((bool)approve["ControlDataSet"][0]["AllowAddRecord"]);

            // Reading a node back goes through the same attributes.
            ActivityNode readApprove = JsonConvert.DeserializeObject<ActivityNode>(approve.ToString());
            Assert.Equal(NodePermision.Read | NodePermision.Write | NodePermision.Erase, readApprove.Permision);
            // Comparing JSON text rather than objects checks that a read followed by a write drops
            // and reorders nothing.
            Assert.Equal(approve["ControlDataSet"].ToString(), JToken.FromObject(readApprove)["ControlDataSet"].ToString());
            DBAdapterNode readExport = JsonConvert.DeserializeObject<DBAdapterNode>(json["Nodes"][1].ToString());
            Assert.Equal(json["Nodes"][1]["ExportDataSet"].ToString(), JToken.FromObject(readExport)["ExportDataSet"].ToString());
            Assert.Equal(new Version(1, 0), JsonConvert.DeserializeObject<Version>("\"1.0\"", new YZVersionConverter()));

            // A participant keeps who it is.
            readApprove.Participants.Add(new Participant { SParam1 = "S_manager", DisplayString = "Manager" });
            Participant participant = JsonConvert.DeserializeObject<ActivityNode>(JsonConvert.SerializeObject(readApprove)).Participants.Single();
            Assert.Equal(new[] { "S_manager", "Manager" }, new[] { participant.SParam1, participant.DisplayString });
            // OU, Member and Role each keep FullName through a write and a read.
            Assert.Equal("Org/Sales", JsonConvert.DeserializeObject<OU>(JsonConvert.SerializeObject(new OU { FullName = "Org/Sales" })).FullName);
            Assert.Equal("Org/ann", JsonConvert.DeserializeObject<Member>(JsonConvert.SerializeObject(new Member { FullName = "Org/ann" })).FullName);
            Assert.Equal("Org/Leads", JsonConvert.DeserializeObject<Role>(JsonConvert.SerializeObject(new Role { FullName = "Org/Leads" })).FullName);
        }

        [Fact]
        public void ANodesDefaultSpriteIsABoxCentredOnItWithItsFontsTextSettings()
        {
            ActivityNode node = new ActivityNode { X = 100, Y = 60 };
            JObject sprite = JObject.Parse(node.Sprite);
            // The 32 by 32 box is centred on the node: 100 − 16 gives x 84, and 60 − 16 gives y
            // 44.
            Assert.Equal(new[] { 84, 44, 32, 32 }, new[] { (int)sprite["x"], (int)sprite["y"], (int)sprite["width"], (int)sprite["height"] });
            JToken text = sprite["sprites"]["text"];
            Assert.Equal(new object[] { "Black", node.Font.FontFamily.Name, 12.0, "normal", "" },
                new object[] { (string)text["fillStyle"], (string)text["fontFamily"], (double)text["fontSize"], (string)text["fontWeight"], (string)text["fontStyle"] });

            node.ForeColor = Color.Red;
            // At 13.5 points the sprite shows fontSize 14. The Bold and Italic flags become
            // fontWeight bold and fontStyle italic.
            node.Font = new Font(node.Font.FontFamily, 13.5f, FontStyle.Bold | FontStyle.Italic);
            text = JObject.Parse(node.Sprite)["sprites"]["text"];
            Assert.Equal(new object[] { "Red", 14.0, "bold", "italic" },
                new object[] { (string)text["fillStyle"], (double)text["fontSize"], (string)text["fontWeight"], (string)text["fontStyle"] });

            // A sprite that was set explicitly is returned as set, instead of the default built
            // from the node.
            node.Sprite = "{\"x\":1}";
            Assert.Equal("{\"x\":1}", node.Sprite);
        }
    }
}
