/*
 * Saves objects to XML and loads them back with XmlSerializer, building a serializer for T through
 * FromTypes on every call. Loading returns default(T) for a missing file or a null stream. Other
 * load errors are rethrown after the stream is closed, and save errors are written to the console
 * and rethrown.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace BelteTor
{
    public static class XmlHelper
    {
        #region"XML"
        //序列化对象，保存到文件
        public static bool SaveObjectAsXml<T>(T obj, string fileName)
        {
            try
            {
                // 创建文件并打开它   
                FileStream fs = new FileStream(fileName, FileMode.Create);

                XmlSerializer s;
                s = XmlSerializer.FromTypes(new Type[] { typeof(T) })[0];

                s.Serialize(fs, obj);

                // 清空缓冲区并且关闭流   
                fs.Close();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }


        //加载文件，反序列化对象
        public static T DecodeXml<T>(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return default(T);
            }

            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            try
            {
                XmlSerializer s;
                s = XmlSerializer.FromTypes(new Type[] { typeof(T) })[0];
                T analysis = (T)s.Deserialize(fs);
                fs.Close();
                return analysis;
            }
            catch (Exception ex)
            {
                fs.Close();
                throw ex;
            }

        }

        /// <summary>
        /// Takes ownership of the stream: it is closed on success and on failure, so callers must
        /// not use it afterwards.
        /// </summary>
        public static T DecodeXmlFromResource<T>(Stream fileStream)
        {
            if (fileStream == null)
            {
                return default(T);
            }


            try
            {
                XmlSerializer s;
                s = XmlSerializer.FromTypes(new Type[] { typeof(T) })[0];
                T analysis = (T)s.Deserialize(fileStream);
                fileStream.Close();
                return analysis;
            }
            catch (Exception ex)
            {
                fileStream.Close();
                throw ex;
            }

        }

        #endregion
    }
}
