/*
 * Stores settings objects as XML in a CPUCores folder under the user's roaming application data,
 * either as plain text or through FileEncryption. Every load and save runs inside a catch-all, so
 * a load shows failure only by returning null and a save not at all. The type argument picks the
 * XmlSerializer, and saving and loading must use the same file name and key.
 */
using CpuCores.Config;
using Encryption;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;


namespace CpuCores.Config
{
    public class PersistableObject
    {
        public PersistableObject()
        {
        }

        /// <summary>
        /// A missing file, malformed XML or a root element for another type all end in null.
        /// </summary>
        public static T Load<T>(string filename) where T : CpuCores.Config.PersistableObject, new()
        {
            T obj = default(T);
            try
            {
                using (System.IO.Stream stream = System.IO.File.OpenRead(getFullPath(filename)))
                {
                    obj = new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(stream) as T;
                }
            }
            catch
            {
            }
            return obj;
        }

        public static T LoadEncrypted<T>(string filename, string key) where T : CpuCores.Config.PersistableObject, new()
        {
            T obj = default(T);
            try
            {
                // An empty array comes back when the file is missing or cannot be decrypted; its
                // text then fails to parse, so the result is null.
                byte[] array = FileEncryption.LoadDecryptedFile(key, PersistableObject.getFullPath(filename));
                System.IO.Stream stream = new System.IO.MemoryStream();
                stream.Write(array, 0, array.Length);
                // The serializer wrote UTF-8, so the bytes are turned into text as UTF-8 before XML
                // parsing.
                obj = (new XmlSerializer(typeof(T))).Deserialize(XmlReader.Create(new System.IO.StringReader(System.Text.Encoding.UTF8.GetString(array)))) as T;
            }
            catch
            {
            }
            return obj;
        }

        /// <summary>
        /// T selects the serializer, so it must match the runtime type of this object, or
        /// serialization throws and nothing is written. The file is replaced only once the XML is
        /// complete.
        /// </summary>
        public void Save<T>(string filename) where T : CpuCores.Config.PersistableObject
        {
            try
            {
                // Creates the CPUCores folder on first save, since the file write below needs it
                // to exist.
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(getFullPath(filename))))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(getFullPath(filename)));
                }
                System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                (new XmlSerializer(typeof(T))).Serialize(memoryStream, this);
                System.IO.File.WriteAllBytes(getFullPath(filename), memoryStream.ToArray());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Serialization into memory finishes before FileEncryption opens the file, so if
        /// serialization throws, the existing file stays as it was.
        /// </summary>
        public void SaveEncrypted<T>(string filename, string key) where T : CpuCores.Config.PersistableObject
        {
            try
            {
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(getFullPath(filename))))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(getFullPath(filename)));
                }
                System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                (new XmlSerializer(typeof(T))).Serialize(memoryStream, this);
                FileEncryption.SaveEncryptedFile(key, getFullPath(filename), memoryStream);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Every file lives in one fixed folder: a name such as "cpucores.data" becomes
        /// ApplicationData\CPUCores\cpucores.data for the current user.
        /// </summary>
        public static string getFullPath(string filename)
        {
            return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "CPUCores", filename);
        }
    }
}
