using System;
using System.Data;
using Xunit;

namespace Zip.Tests
{
    public class CompressDataTests
    {
        [Fact]
        public void UnCompressRestoresTheCompressedDataSet()
        {
            DataSet data = new DataSet("Shop");
            DataTable items = data.Tables.Add("Items");
            items.Columns.Add("Id", typeof(int));
            items.Columns.Add("Name", typeof(string));
            items.Rows.Add(1, "pen");
            items.Rows.Add(2, DBNull.Value);
            DataTable tags = data.Tables.Add("Tags");
            tags.Columns.Add("Tag", typeof(string));
            tags.Rows.Add("blue");
            CompressData compressor = new CompressData();

            DataSet restored = compressor.UnCompress(compressor.Compress(data));

            Assert.Equal("Shop", restored.DataSetName);
            Assert.Equal(2, restored.Tables.Count);
            DataTable restoredItems = restored.Tables["Items"];
            Assert.Equal(typeof(int), restoredItems.Columns["Id"].DataType);
            Assert.Equal(typeof(string), restoredItems.Columns["Name"].DataType);
            Assert.Equal(new object[] { 1, "pen" }, restoredItems.Rows[0].ItemArray);
            Assert.Equal(new object[] { 2, DBNull.Value }, restoredItems.Rows[1].ItemArray);
            Assert.Equal(new object[] { "blue" }, restored.Tables["Tags"].Rows[0].ItemArray);
            Assert.Empty(compressor.UnCompress(compressor.Compress(new DataSet())).Tables);
        }
    }
}
