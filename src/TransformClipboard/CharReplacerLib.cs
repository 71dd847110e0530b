/*
 * Keeps one lazily created instance of character-replacement data and turns it into replace
 * transformers. On first access it is filled from an XML file, or failing that a JSON file, in the
 * app's Transformers folder. The load happens only when the ENABLE_SYSTEM_GENERATED_TRANFORMERS
 * setting lists at least one feature. ReplaceChars maps a group key to a set of equivalent
 * strings, and CharNames maps a string to a display name. CharTransformers then builds
 * CharReplaceTransformer objects from the groups, each with a few inline unit tests, for whichever
 * features that setting enables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Toolkit;
using TransformClipboard.Serialization;
using TransformClipboard.Transformers;

namespace TransformClipboard
{
    [Serializable]
    public class CharReplacerLib
    {
        /// <summary>
        /// Guards the check-and-create in Instance, so concurrent first callers build and load only
        /// one object.
        /// </summary>
        private static object LOCK_OBJECT = new object();
        private static CharReplacerLib _Instance = null;

        public SerializableDictionary<string, string[]> ReplaceChars { get; set; }
        public SerializableDictionary<string, string> CharNames { get; set; }

        private CharReplacerLib() {
            ReplaceChars = new SerializableDictionary<string, string[]>();
            CharNames = new SerializableDictionary<string, string>();
        }

        /// <summary>
        /// Read once when the type is initialized. A null or empty list skips file loading, and
        /// each feature check in CharTransformers then fails.
        /// </summary>
        private static readonly List<string> EnabledFeatures = Tools.GetAppSettingList("ENABLE_SYSTEM_GENERATED_TRANFORMERS");
        private static bool IsEnabled(string feature)
        {
            return EnabledFeatures != null && EnabledFeatures.Contains(feature);
        }

        public static CharReplacerLib Instance
        {
            get
            {
                lock (LOCK_OBJECT)
                {
                    // Creation and loading happen together inside the lock, so no caller sees a
                    // half-loaded instance from a racing thread.
                    if (_Instance == null)
                    {
                        _Instance = new CharReplacerLib();

                        if (EnabledFeatures != null && EnabledFeatures.Count > 0)
                        {
                            try
                            {
                                var serFactory = new SerializationToolsFactory<CharReplacerLib>();
                                FileInfo inFile = new FileInfo(Tools.GetAppRelativePath("./Transformers/CharReplacers.xml"));
                                // XML is tried first; the JSON file is used only when the XML file
                                // is absent. If neither exists, the empty instance is kept.
                                if (!inFile.Exists)
                                {
                                    inFile = new FileInfo(Tools.GetAppRelativePath("./Transformers/CharReplacers.json"));
                                    if (!inFile.Exists)
                                        return _Instance;
                                }


                                var serDes = serFactory.GetForFile(inFile);
                                if (serDes == null)
                                    return _Instance;

                                // The empty instance is passed as the second argument, and the
                                // deserialized object replaces it.
                                _Instance = serDes.Deserialize(inFile, _Instance);
                            }
                            catch (Exception ex)
                            {
                                // A failed load is logged and the instance created above is kept,
                                // so callers still get an object with empty dictionaries.
                                Tools.WriteErrorEventLogEntry(ex);
                            }
                        }
                    }

                    return _Instance;
                }
            }
        }

        /// <summary>
        /// Falls back to the input itself when there is no name table or no entry, so callers
        /// always get displayable text.
        /// </summary>
        public string CharName(string c)
        {
            if (CharNames == null)
                return c;

            if (!CharNames.TryGetValue(c, out string retVal))
                return c;

            return retVal;
        }

        public static string CharNumbers(string cn) {
            var retval = new List<string>();
            foreach (var c in cn) {
                // Encoding.Unicode is little-endian UTF-16, so 'A' encodes as 41 00.
                byte[] bytes = Encoding.Unicode.GetBytes(c.ToString());
                if (bytes != null && bytes.Length >= 1) {
                    // Reversing gives the big-endian order 00 41, and dropping the leading zero
                    // byte yields "0x41". A char above 0xFF such as U+2014 (14 20 reversed to 20
                    // 14) keeps both bytes.
                    bytes = bytes.Reverse().ToArray();
                    if (bytes[0] == 0)
                        bytes = bytes.Skip(1).ToArray();
                    retval.Add("0x" + string.Join("", bytes.Select(b => b.ToString("x2"))));
                }
            }
            return string.Join(",", retval);
        }

        [XmlIgnore]
        [JsonIgnore]
        public List<TextTransformerBase> CharTransformers
        {
            get
            {
                // Starts at 1 and is pre-incremented, so the first transformer gets rank 2 and
                // ranks follow build order.
                var rankCounter = 1;
                var retVal = new List<TextTransformerBase>();
                // Sorting by trimmed, lowercased key makes the order and ranks of the generated
                // transformers independent of file order.
                var keys = ReplaceChars.Keys.OrderBy(s => s.Trim().ToLower()).ToArray();

                // With CHAR_REPLACE, every ordered pair of distinct keys yields one transformer,
                // so n groups give n*(n-1) transformers (3 keys give 6). Each replaces every
                // string in key1's group with the first string of key2's group.
                if (IsEnabled("CHAR_REPLACE"))
                    foreach (var key1 in keys)
                    {
                        foreach (var key2 in keys)
                        {
                            if (key1 != key2)
                            {
                                var input = ReplaceChars[key1];
                                var output = ReplaceChars[key2].FirstOrDefault();
                                var NewTransformer = new CharReplaceTransformer(CharReplaceTransformer.CharReplaceMode.Replace, input, output);
                                NewTransformer.Rank = ++rankCounter;
                                NewTransformer.AddUT("Basic Blank Test " + NewTransformer.Name, "", "");
                                NewTransformer.AddUT("Basic Null Test " + NewTransformer.Name, null, "");
                                if (input != null && output != null)
                                {
                                    // For input ["a","b"] and output "x", the test expects "ab" to
                                    // become "xx": the output is repeated once per input string.
                                    NewTransformer.AddUT("Basic Test " + NewTransformer.Name, string.Join("", input), string.Concat(Enumerable.Repeat(output, input.Count())));
                                }
                                retVal.Add(NewTransformer);
                            }
                        }
                    }

                // For each group, one transformer is added per CharReplaceMode whose upper-cased
                // name is listed in the setting. These use an empty replacement and get only the
                // blank and null tests.
                foreach (var key in keys)
                {
                    var input = ReplaceChars[key];

                    foreach (CharReplaceTransformer.CharReplaceMode mode in Enum.GetValues(typeof(CharReplaceTransformer.CharReplaceMode)))
                    {
                        if (IsEnabled(mode.ToString().ToUpper()))
                        {
                            var NewTransformer = new CharReplaceTransformer(mode, input, string.Empty);
                            NewTransformer.Rank = ++rankCounter;
                            NewTransformer.AddUT("Basic Blank Test " + NewTransformer.Name, "", "");
                            NewTransformer.AddUT("Basic Null Test " + NewTransformer.Name, null, "");
                            retVal.Add(NewTransformer);
                        }
                    }
                }


                return retVal;
            }
        }
    }
}
