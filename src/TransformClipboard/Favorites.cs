/*
 * Counts how often each favorite key is used and keeps the counts in a per-user file, using a
 * serializer chosen by the file name. The counts load at construction; Increment changes only
 * memory, and Save or Reset writes the file. GetOrderedKeys returns the most-used keys first. When
 * Tools.GetUserFile yields no file, loading, saving and counting are skipped and no keys are
 * returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Toolkit;
using TransformClipboard.Serialization;

namespace TransformClipboard
{
    public class Favorites
    {
        private readonly FileInfo MyFile;
        private readonly ISerializationTools<SerializableDictionary<string, int>> SerDes; 
        /// <summary>
        /// Key: The favorite
        /// Value: The number of times it was used
        /// </summary>
        private SerializableDictionary<string, int> Data = new SerializableDictionary<string, int>();
        public Favorites(string fileName)
        {
            SerDes = new SerializationToolsFactory<SerializableDictionary<string, int>>().GetForFile(fileName);
            MyFile = Tools.GetUserFile(fileName);
            Load();
        }

        private bool Enabled
        {
            get { return MyFile != null; }
        }

        public string FilePath {
            get {
                if (MyFile == null)
                    return "";

                return MyFile.FullName;
            }
        }

        private void Load()
        {
            if (Enabled)
            {
                // A null result from deserializing, such as an empty or unreadable file, leaves an
                // empty table.
                Data = SerDes.Deserialize(MyFile, null) ?? new SerializableDictionary<string, int>();
            }
            else
                Data = new SerializableDictionary<string, int>();
        }

        public void Save()
        {
            try
            {
                if (Enabled)
                   File.WriteAllText(MyFile.FullName, SerDes.Serialize(Data));
            }
            catch (Exception ex)
            {
                Tools.WriteErrorEventLogEntry(ex);
            }
        }

        public int Count
        {
            get { return Data.Count; }
        }

        /// <summary>
        /// Unlike Increment, clearing is written to the file at once.
        /// </summary>
        public void Reset()
        {
            Data = new SerializableDictionary<string, int>();
            Save();
        }

        public void Increment(string key)
        {
            if (!Enabled)
                return;

            // A key is added with count 1 on first use; other counts are kept until Save persists
            // them.
            if (Data.ContainsKey(key))
                Data[key] = Data[key] + 1;
            else
                Data[key] = 1;
        }

        public List<string> GetOrderedKeys(int limit)
        {
            // Sorts by count descending and returns at most limit keys. For {a:3, b:5, c:1} with
            // limit 2 the result is [b, a], and a limit of 0 or less returns an empty list.
            return ((!Enabled || limit <= 0) ? 
                new List<string>() : 
                Data.OrderByDescending((kvp) => kvp.Value).Select((kvp) => kvp.Key).Take(limit)
            ).ToList();
        }
    }
}
