/*
 * Checks CompressData in both directions. A two-table DataSet holding a DBNull value survives
 * Compress then UnCompress with its names, column types and values intact. An empty DataSet comes
 * back with no tables, and bytes holding a plainly serialized DataSet are refused.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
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
            // A DBNull cell checks that missing values come back as DBNull.
            items.Rows.Add(2, DBNull.Value);
            DataTable tags = data.Tables.Add("Tags");
            tags.Columns.Add("Tag", typeof(string));
            tags.Rows.Add("blue");
            CompressData compressor = new CompressData();

            DataSet restored = compressor.UnCompress(compressor.Compress(data));
            byte[] empty = compressor.Compress(new DataSet());
            MemoryStream serialized = new MemoryStream();
            // Decompressing separately gives the serialized length, to compare with the size that
            // the gzip trailer records.
            new GZipStream(new MemoryStream(empty), CompressionMode.Decompress).CopyTo(serialized);

            Assert.Equal("Shop", restored.DataSetName);
            Assert.Equal(2, restored.Tables.Count);
            DataTable restoredItems = restored.Tables["Items"];
            Assert.Equal(typeof(int), restoredItems.Columns["Id"].DataType);
            Assert.Equal(typeof(string), restoredItems.Columns["Name"].DataType);
            Assert.Equal(new object[] { 1, "pen" }, restoredItems.Rows[0].ItemArray);
            Assert.Equal(new object[] { 2, DBNull.Value }, restoredItems.Rows[1].ItemArray);
            Assert.Equal(new object[] { "blue" }, restored.Tables["Tags"].Rows[0].ItemArray);
            // Gzip's last four bytes hold the uncompressed size modulo 2^32 in little-endian
            // order, read here in the machine's byte order. They match only if Compress closed the
            // gzip stream before taking the bytes.
            Assert.Equal(serialized.Length, BitConverter.ToUInt32(empty, empty.Length - 4)); // the gzip trailer ends the bytes
            Assert.Empty(compressor.UnCompress(empty).Tables);
        }

        [Fact]
        public void UnCompressRefusesBytesOfAnotherType()
        {
            MemoryStream packed = new MemoryStream();
            using (GZipStream gzip = new GZipStream(packed, CompressionMode.Compress))
            {
                // A DataSet is serialized directly instead of a surrogate, so System.Data.DataSet
                // is not on the binder's list. The SerializationException is expected to pass the
                // ApplicationException catch.
                new BinaryFormatter().Serialize(gzip, new DataSet("Shop"));
            }

            Assert.Throws<SerializationException>(() => new CompressData().UnCompress(packed.ToArray()));
        }
    }
}
