/*
 * Writes an object graph to a file with BinaryFormatter and reads it back; Accounts uses it for
 * accounts.dat.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.IO;

namespace zalrador
{
    public class Serializer
    {
        public Serializer()
        {
        }
        public void SerializeObject(string filename, object objectToSerialize)
        {
            // FileMode.Create overwrites any existing file. IO and serialization errors are not
            // caught here and reach the caller.
            using (Stream stream = File.Open(filename, FileMode.Create))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // Simple assembly style does not require the exact assembly version when types are
                // matched, so both methods must set it for files to load after that version
                // changes.
                formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                formatter.Serialize(stream, objectToSerialize);
            }
        }

        /// <summary>
        /// Returns null instead of throwing on a missing or unreadable file.
        /// </summary>
        public object DeSerializeObject(string filename)
        {
            object result;
            try
            {
                stat.imsg("Deserialize: Read file {0}", filename);
                using (Stream stream = File.Open(filename, FileMode.Open))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                    // The caller casts the result to the type it expects.
                    result = formatter.Deserialize(stream);
                }
                return result;
            }
            catch (Exception x)
            {
                stat.imsg("DeSerializeObject failed {0}", x.ToString());
            }
            return null;
        }
    }
}
