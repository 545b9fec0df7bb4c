// Stand-in for Microsoft's DataSetSurrogate sample assembly (namespace DataSetSurrogate), which no package serves.
// It holds only what CompressData calls: it carries a DataSet's name, tables, columns with their types and
// row values (DBNull kept) through serialization, and builds a new DataSet from them.
using System;
using System.Data;

namespace DataSetSurrogate
{
    [Serializable]
    public class DataSetSurrogate
    {
        /// <summary>
        /// Only names, column types and row values are kept, so keys, constraints, relations and
        /// row states are lost and every row comes back as added. Microsoft's DataSetSurrogate
        /// carries those too.
        /// </summary>
        private string dataSetName;
        private string[] tableNames;
        private string[][] columnNames;
        private Type[][] columnTypes;
        private object[][][] rows;

        public DataSetSurrogate(DataSet ds)
        {
            int tableCount = ds.Tables.Count;
            dataSetName = ds.DataSetName;
            tableNames = new string[tableCount];
            columnNames = new string[tableCount][];
            columnTypes = new Type[tableCount][];
            rows = new object[tableCount][][];
            for (int t = 0; t < tableCount; t++)
            {
                DataTable table = ds.Tables[t];
                tableNames[t] = table.TableName;
                columnNames[t] = new string[table.Columns.Count];
                columnTypes[t] = new Type[table.Columns.Count];
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    columnNames[t][c] = table.Columns[c].ColumnName;
                    columnTypes[t][c] = table.Columns[c].DataType;
                }
                rows[t] = new object[table.Rows.Count][];
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    rows[t][r] = table.Rows[r].ItemArray;
                }
            }
        }

        public DataSet ConvertToDataSet()
        {
            DataSet ds = new DataSet(dataSetName);
            for (int t = 0; t < tableNames.Length; t++)
            {
                DataTable table = ds.Tables.Add(tableNames[t]);
                for (int c = 0; c < columnNames[t].Length; c++)
                {
                    table.Columns.Add(columnNames[t][c], columnTypes[t][c]);
                }
                foreach (object[] values in rows[t])
                {
                    table.Rows.Add(values);
                }
            }
            return ds;
        }
    }
}
