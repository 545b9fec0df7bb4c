/*
 * Turns a DataSet into gzip-compressed bytes and back. Compress copies the set into a
 * DataSetSurrogate, serializes it with BinaryFormatter into memory and gzips the result.
 * UnCompress undoes these steps, and its nested binder refuses any type name outside its list
 * before that object is built. Both methods return null only for an ApplicationException; other
 * failures reach the caller, including the binder's SerializationException.
 */
using System;
using System.Data;
using System.Linq;

namespace Zip
{
    public class CompressData
    {
        public CompressData()
        {
        }
        // Summary:
        //     Compress를 수행한다
        // Arguments:
        //     data Dataset
        // Returns:
        //     Byte[] 
        public byte[] Compress(DataSet data)
        {
            byte[] functionReturnValue = null;

            try
            {
                var lSurData = new DataSetSurrogate.DataSetSurrogate(data);

                var lBinFormat = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                var lStream = new System.IO.MemoryStream();

                lBinFormat.Serialize(lStream, lSurData);

                var lCompStream = new System.IO.MemoryStream();

                // Create a compression stream pointing to the destiantion stream
                var lGzip = new System.IO.Compression.GZipStream(lCompStream, System.IO.Compression.CompressionMode.Compress, true);

                // Now copy the bytes from the member stream into the compression stream.
                var lSourceBuffer = lStream.GetBuffer();
                // GetBuffer returns the whole backing array, which can be longer than what was
                // written, so only Length bytes are copied. In a checked block, a stream over
                // int.MaxValue bytes throws OverflowException instead of passing a wrapped count.
                checked
                {
                    lGzip.Write(lSourceBuffer, 0, (int)lStream.Length);
                }

                // Closing writes the gzip trailer. Because leaveOpen was true, lCompStream stays
                // open, and ToArray has to come after this line for the bytes to include the
                // trailer.
                lGzip.Close();

                functionReturnValue = lCompStream.ToArray();
            }
            catch (ApplicationException)
            {
                functionReturnValue = null;
            }
            return functionReturnValue;
        }


        // Summary:
        //     Uncompress를 수행한다
        // Arguments:
        //     data Byte[]
        // Returns:
        //     Dataset 
        public DataSet UnCompress(byte[] data)
        {
            DataSet functionReturnValue = null;
            try
            {

                var lCompStream = new System.IO.MemoryStream(data);

                // Create a decompression stream over the source stream
                var lGzip = new System.IO.Compression.GZipStream(lCompStream, System.IO.Compression.CompressionMode.Decompress, true);

                var lBinFormat = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // Set before Deserialize, so the type names read from the stream are checked
                // against the allowed list.
                lBinFormat.Binder = new SurrogateBinder();

                // Deserialize reads straight from the gzip stream, so the bytes are decompressed
                // as they are parsed. Another root type fails in the binder, or in this cast if
                // the binder allowed it.
                var lSurData = (DataSetSurrogate.DataSetSurrogate)lBinFormat.Deserialize(lGzip);

                functionReturnValue = lSurData.ConvertToDataSet();
            }
            catch (ApplicationException)
            {
                functionReturnValue = null;
            }

            return functionReturnValue;

        }

        // Lets UnCompress build only the surrogate and the types that it carries, so that bytes from outside
        // construct no other object.
        private class SurrogateBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Column types are Type objects, which the core library serializes through its
            /// non-public UnitySerializationHolder, so that type is fetched by name.
            /// </summary>
            private static readonly Type[] allowedTypes = { typeof(DataSetSurrogate.DataSetSurrogate), typeof(Type), typeof(Type[]), typeof(object[][]), typeof(DBNull), typeof(Guid), typeof(DateTimeOffset),
                typeof(object).Assembly.GetType("System.UnitySerializationHolder") };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the simple assembly name is compared, so the version, culture and key in
                // assemblyName do not matter.
                string lAssembly = new System.Reflection.AssemblyName(assemblyName).Name;
                if (!allowedTypes.Any(t => t.FullName == typeName && t.Assembly.GetName().Name == lAssembly))
                {
                    throw new System.Runtime.Serialization.SerializationException("UnCompress does not read " + typeName + ".");
                }
                // Returning null leaves BinaryFormatter to load the type in its usual way, so this
                // method only vetoes.
                return null;
            }
        }
    }

}
