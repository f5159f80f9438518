/*
 * Gives every type a Clone extension that writes the object to an in-memory stream and reads a new
 * object graph back; a null source returns default(T) without serializing anything.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ToolLibrary
{
    public static class ObjectOperator
    {
        /// <summary>
        /// Deep copy through BinaryFormatter; the object's classes must be [Serializable].
        /// </summary>
        public static T Clone<T>(this T source)
        {
            if (source == null)
            {
                return default(T);
            }
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, source);
                // Serialize leaves the position at the end of the data, so rewinding lets
                // Deserialize read from the start.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
