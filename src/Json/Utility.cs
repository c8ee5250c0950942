using OBSCURAS.Log;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.Json;

namespace OBSCURAS.Json
{
    /// <summary>
    /// Json utility class
    /// </summary>
    internal static class Utility
    {
        /// <summary>
        /// Read Json file
        /// </summary>
        /// <typeparam name="T">Type of Json data returned</typeparam>
        /// <param name="filePath">Json file full path</param>
        /// <returns>Json data</returns>
        internal static T? ReadJson<T>(string filePath)
        {
            T? loadJson = default;

            try
            {
                // A missing file is not an error: it returns default without logging.
                if (File.Exists(filePath))
                {
                    loadJson = JsonSerializer.Deserialize<T>(File.ReadAllText(filePath));
                }
            }
            catch (Exception ex)
            {
                // Any read or parse failure is logged and swallowed, and the caller receives
                // default, which is null for reference types.
                Loggg.ExceptionError("ReadJson" + typeof(T).Name + " error", ex);
            }
            return loadJson;
        }

        /// <summary>
        /// Write Json file
        /// </summary>
        /// <typeparam name="T">>Data type to be written</typeparam>
        /// <param name="saveJson">Data</param>
        /// <param name="fileName">File name</param>
        internal static void WriteJson<T>(T saveJson, string fileName)
        {
            // Serializes before touching the file, so a serialization exception leaves the
            // existing file in place.
            string toWrite = JsonSerializer.Serialize(saveJson);
            if (File.Exists(fileName))
            {
                // Between this delete and the write, the file does not exist; a failed write
                // leaves no file at all.
                File.Delete(fileName);
            }
            File.WriteAllText(fileName, toWrite);
        }

        /// <summary>
        /// Deeply copy the object
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="target">Object to be copy</param>
        /// <returns>Copied object</returns>
        public static T DeepCopy<T>(T target)
        {
            T result;
            BinaryFormatter bf = new();
            using MemoryStream ms = new();
            bf.Serialize(ms, target);
            // Rewinds to the start so deserialization reads what was just written.
            ms.Position = 0;
            result = (T)bf.Deserialize(ms);
            ms.Close();

            return result;
        }
    }
}
