/*
 * Supplies date-format transformers. When the setting contains DATE_FORMAT, the list of format
 * strings is read once at type initialization from DateFormats.json, or failing that
 * DateFormats.xml, in the Transformers folder. DateTimeTransformers builds one
 * DateTimeReplaceTransformer per format, each with blank, null and sample-date tests. Instance
 * hands out a single lazily created object under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TransformClipboard.Serialization;
using TransformClipboard.Transformers;

namespace TransformClipboard
{
    public class DateReplacerLib
    {
        private static object LOCK_OBJECT = new object();
        private static DateReplacerLib _Instance = null;

        public static DateReplacerLib Instance
        {
            get
            {
                lock (LOCK_OBJECT)
                {
                    if (_Instance == null)
                    {
                        _Instance = new DateReplacerLib();
                    }

                    return _Instance;
                }
            }
        }

        public static string[] GetOutputFormats()
        {
            string[] retVal = new string[0];

            var features = Tools.GetAppSettingList("ENABLE_SYSTEM_GENERATED_TRANFORMERS");
            // Without DATE_FORMAT the format list stays empty, so DateTimeTransformers returns no
            // transformers.
            if (!features.Contains("DATE_FORMAT"))
                return retVal;

            try
            {
                var serFactory = new SerializationToolsFactory<string[]>();
                FileInfo inputFile = new FileInfo(Tools.GetAppRelativePath("./Transformers/DateFormats.json"));
                if (!inputFile.Exists) {
                    inputFile = new FileInfo(Tools.GetAppRelativePath("./Transformers/DateFormats.xml"));
                    if (!inputFile.Exists)
                        return retVal;
                }

                var serDes = serFactory.GetForFile(inputFile);
                if (serDes == null)
                    return new string[0];

                // The empty array is passed as the second argument to the deserializer.
                return serDes.Deserialize(inputFile, retVal);
            }
            catch (Exception ex)
            {
                // Any load failure is logged and an empty list is used.
                Tools.WriteErrorEventLogEntry(ex);
            }

            return retVal;
        }

        public List<DateTimeReplaceTransformer> DateTimeTransformers
        {
            get
            {
                var retVal = new List<DateTimeReplaceTransformer>();
                // A fixed sample makes expected results reproducible. The test input is
                // "2020-04-10 11:23:59.345", and the expected text is the sample in the given
                // format; "yyyyMMdd" would give "20200410".
                var sample = new DateTime(2020, 04, 10, 11, 23, 59, 345);
                foreach (var format in OutputFormats)
                {
                    var tt = new DateTimeReplaceTransformer(format);
                    tt.AddUT("Basic Blank Test " + tt.Name, "", "");
                    tt.AddUT("Basic Null Test " + tt.Name, null, "");
                    tt.AddUT("Basic Test " + tt.Name, sample.ToString("yyyy-MM-dd HH:mm:ss.fff"), sample.ToString(format));

                    retVal.Add(tt);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Initialized once per process when the type is first used, so later edits to the format
        /// files are not picked up.
        /// </summary>
        private static string[] OutputFormats = GetOutputFormats();

        public DateReplacerLib()
        {
        }
    }
}
