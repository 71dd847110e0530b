/*
 * Static helpers that clean up text (space, newline and escape normalization), read an assembly's
 * build timestamp from its file header, write to the Windows Application event log, locate the
 * running program and its files, and read typed values from appSettings. The only shared state is
 * the cached preferred assembly and small icon, both filled lazily on first successful read and
 * never reset. Most members catch their own exceptions, log them through WriteEventLogEntry or
 * Toolkit.Alerter.DebugStatic, and return a fallback value instead of throwing. Path helpers build
 * on each other: CurrentPath uses PreferredAssembly plus an app setting, and GetAppRelativePath,
 * GetFileText and GetUserFile build on that.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TransformClipboard
{
    public static class Tools
    {
        public delegate void LogWriter(string message);
        /// <summary>
        /// Filled on the first read of PreferredAssembly and reused for the life of the process.
        /// </summary>
        private static Assembly _PreferredAssembly = null;
        /// <summary>
        /// Stays null if the icon lookup throws, so the next read of AppSmallIcon tries again.
        /// </summary>
        private static System.Drawing.Icon _AppSmallIcon = null;

        public static string NormalizeString(string txt)
        {
            // Null becomes empty; upper-casing happens before the ASCII-only regex, so a non-ASCII
            // letter still turns into an underscore.
            txt = (txt ?? "").Trim().ToUpper();
            // Worked example: " hello-world!! " becomes "HELLO-WORLD!!", then "HELLO_WORLD__",
            // then "HELLO_WORLD" after the underscores are trimmed from both ends.
            txt = System.Text.RegularExpressions.Regex.Replace(txt, @"[^A-Za-z0-9]", "_").Trim('_');
            // A loop is needed because one Replace pass is not enough: "A___B" becomes "A__B"
            // after the first pass and "A_B" after the second.
            while (txt.Contains("__")) { txt = txt.Replace("__", "_"); }
            return txt;
        }

        public static string NormalizeSpaces(string txt)
        {
            // Maps the non-breaking space, the typographic and ideographic spaces, the zero-width
            // characters and the byte order mark each to one ASCII space, so string length is
            // unchanged and runs of spaces are not collapsed.
            return (txt ?? "")
                .Replace('\u00A0', ' ')
                .Replace('\u1680', ' ')
                .Replace('\u180E', ' ')
                .Replace('\u2000', ' ')
                .Replace('\u2001', ' ')
                .Replace('\u2002', ' ')
                .Replace('\u2003', ' ')
                .Replace('\u2004', ' ')
                .Replace('\u2005', ' ')
                .Replace('\u2006', ' ')
                .Replace('\u2007', ' ')
                .Replace('\u2008', ' ')
                .Replace('\u2009', ' ')
                .Replace('\u200A', ' ')
                .Replace('\u200B', ' ')
                .Replace('\u200C', ' ')
                .Replace('\u200D', ' ')
                .Replace('\u202F', ' ')
                .Replace('\u205F', ' ')
                .Replace('\u2060', ' ')
                .Replace('\u3000', ' ')
                .Replace('\uFEFF', ' ');
        }

        public static string NormalizeNewLines(string txt)
        {
            // The order matters: "\r\n" is replaced before a lone "\r", so a CRLF pair becomes one
            // "\n" rather than two. The control characters 0x11 and 0x12 and the Unicode line and
            // paragraph separators are also treated as line breaks.
            return (txt ?? "")
                .Replace(Environment.NewLine, "\n")
                .Replace("\r\n", "\n")
                .Replace("\r", "\n")
                .Replace(Convert.ToChar(0x11), '\n') // [RegEx]: \x11 or Char(17)
                .Replace(Convert.ToChar(0x12), '\n') // [RegEx]: \x12 or Char(18)
                .Replace('\u0085', '\n')
                .Replace('\u2028', '\n')
                .Replace('\u2029', '\n');
        }

        public static string UnescapePseudoEscapeSequences(string input, bool enabled)
        {
            // Null or empty input gives an empty string whether or not unescaping is enabled.
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            if (!enabled)
            {
                return input;
            }

            // Only these four two-character sequences are turned into real characters, so "a\tb"
            // written with a literal backslash becomes "a", a tab, then "b". "\l" expands to the
            // platform newline rather than a fixed character.
            return input
            .Replace(@"\l", Environment.NewLine)
            .Replace(@"\n", "\n")
            .Replace(@"\r", "\r")
            .Replace(@"\t", "\t");
        }
        /////////////////////////////////////////////////////////

        public static DateTime GetCodeCompileDate() => GetCodeCompileDate(new DateTime(1900, 1, 1));

        /// <summary>
        /// Uses the assembly of the method that called this overload.
        /// </summary>
        public static DateTime GetCodeCompileDate(DateTime errorDefault) => GetCodeCompileDate(Assembly.GetCallingAssembly(), errorDefault);

        public static DateTime GetCodeCompileDate(Assembly asb, DateTime errorDefault)
        {
            if (asb == null)
            {
                return errorDefault;
            }

            try
            {
                var asbLocation = asb.Location;
                // Only the first 2048 bytes are read, which must cover both the DOS header and the
                // start of the PE header.
                var headerBytes = new Byte[2048];

                using (System.IO.Stream s = new System.IO.FileStream(asbLocation, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    s.Read(headerBytes, 0, 2048);
                }

                DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Offset 60 of a PE file holds the offset of the PE signature. The Int32 eight
                // bytes past that point is the COFF TimeDateStamp, in seconds since the Unix
                // epoch. For example, if offset 60 holds 128, the stamp is read at byte 136. An
                // offset past the buffer throws and is caught below.
                d = d.AddSeconds(BitConverter.ToInt32(headerBytes, BitConverter.ToInt32(headerBytes, 60) + 8));
                d = d.ToLocalTime();

                return d;
            }
            catch (Exception ex)
            {
                // A failure, such as an empty Location for an assembly loaded from memory, ends in
                // errorDefault.
                Toolkit.Alerter.DebugStatic(ex.ToString());
            }

            return errorDefault;
        }

        /////////////////////////////////////////////////////////

        public static void WriteErrorEventLogEntry(Exception ex)
        {
            if (ex == null) { return; }
            WriteEventLogEntry(ex.ToString(), true);
        }

        /// <summary>Alternatively Log4Net may be used</summary>
        public static void WriteEventLogEntry(string msg, bool isError)
        {
            if (string.IsNullOrEmpty(msg)) { return; }

            try
            {
                Toolkit.Alerter.DebugStatic("{0:HH:mm:ss.fff} @ WriteEventLogEntry:\n{1}", DateTime.Now, msg);
                // Writes under the "TransformClipboard" source with event id 1 and category 1. If
                // that source is not yet registered, writing may need elevated rights; any failure
                // is caught below.
                using (var eventLog = new EventLog("Application", Environment.MachineName, "TransformClipboard"))
                {
                    eventLog.WriteEntry(msg, isError ? EventLogEntryType.Error : EventLogEntryType.Information, 1, 1);
                }
            }
            catch (Exception ex)
            {
                // A logging failure goes only to the debug output, so logging never recurses into
                // itself.
                Toolkit.Alerter.DebugStatic(ex.ToString());
            }
        }

        /////////////////////////////////////////////////////////

        public static string CurrentExecutable
        {
            get
            {
                try
                {
                    // Should be similar to PreferredAssembly.Location
                    string filePath = Process.GetCurrentProcess().MainModule.FileName;
                    if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) { return string.Empty; }

                    // Should be similar to PreferredAssembly.Location
                    return filePath.Replace(".vshost.exe", ".exe");
                }
                catch (Exception ex)
                {
                    Toolkit.Alerter.DebugStatic(ex.ToString());
                }

                return string.Empty;
            }
        }

        public static Assembly PreferredAssembly
        {
            get
            {
                if (_PreferredAssembly != null)
                {
                    return _PreferredAssembly;
                }

                // GetEntryAssembly can return null, for example when the process was started by
                // unmanaged code, so the chain falls back to the calling and then the executing
                // assembly.
                _PreferredAssembly = Assembly.GetEntryAssembly();
                if (_PreferredAssembly == null)
                {
                    _PreferredAssembly = Assembly.GetCallingAssembly();
                    if (_PreferredAssembly == null)
                    {
                        _PreferredAssembly = Assembly.GetExecutingAssembly();
                        if (_PreferredAssembly == null)
                        {
                            _PreferredAssembly = Assembly.GetAssembly(typeof(Tools).GetType());
                        }
                    }
                }

                return _PreferredAssembly;
            }
        }

        public static string AppSystemName
        {
            get
            {
                string name = "";
                try
                {
                    // Gives the file name without its extension and without any ".vshost" part. If
                    // Location throws, the error goes to the event log and the name stays empty.
                    name = Path.GetFileNameWithoutExtension(PreferredAssembly.Location).Replace(".vshost", "").Trim();
                }
                catch (Exception ex)
                {
                    WriteErrorEventLogEntry(ex);
                }

                if (string.IsNullOrWhiteSpace(name))
                {
                    name = "";
                }

                return name;
            }
        }

        public static string CurrentPath
        {
            get
            {
                // AppSettings returns null for a missing key, which is handled here the same way
                // as an empty value.
                var pathAdjustment = GetAppSetting("TEST_ROOT_RELATIVE_PATH_ADJUSTMENT", "");
                var currentDirPath = Path.GetDirectoryName(PreferredAssembly.Location);
                if (string.IsNullOrEmpty(pathAdjustment)) { return currentDirPath; }

                // Path.Combine does not normalize the result, so a bin folder combined with
                // "..\.." keeps the dots in the returned string.
                return Path.Combine(currentDirPath, pathAdjustment);
            }
        }

        public static System.Drawing.Icon AppSmallIcon
        {
            get
            {
                if (_AppSmallIcon == null)
                {
                    try
                    {
                        _AppSmallIcon = ShellIcon.GetSmallIcon(PreferredAssembly.Location);
                    }
                    catch (Exception ex)
                    {
                        Tools.WriteErrorEventLogEntry(ex);
                    }
                }

                return _AppSmallIcon;
            }
        }

        public static string GetAppRelativePath(string relativeFilePath)
        {
            // Forward slashes are turned into backslashes, and null is treated as "", which gives
            // CurrentPath itself. A rooted argument replaces CurrentPath entirely.
            return Path.Combine(CurrentPath, (relativeFilePath ?? "").Replace("/", @"\"));
        }

        public static FileInfo GetUserFile(string fileName)
        {
            try
            {
                var userPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (!Directory.Exists(userPath))
                {
                    // Falls back to the application folder when the roaming profile folder is
                    // unavailable.
                    userPath = TransformClipboard.Tools.GetAppRelativePath("");
                }

                // The result is <base>\<AppSystemName>\User Settings. An empty AppSystemName is
                // skipped by Path.Combine, so the folder then sits directly under the base.
                userPath = Path.Combine(userPath, TransformClipboard.Tools.AppSystemName, "User Settings");
                if (!Directory.Exists(userPath))
                {
                    Directory.CreateDirectory(userPath);
                }
                
                var fileInfo = new FileInfo(Path.Combine(userPath, fileName));
                if (!fileInfo.Exists)
                {
                    // Creates an empty file and disposes the returned stream at once, so no file
                    // handle is left open.
                    using (var f = fileInfo.Create()) { }
                }
                else
                {
                    if (fileInfo.IsReadOnly)
                    {
                        // Clears the read-only flag so callers can write. If this fails, the file
                        // is still returned.
                        try { fileInfo.IsReadOnly = false; }
                        catch (Exception ex)
                        {
                            Tools.WriteErrorEventLogEntry(ex);
                        }
                    }
                }

                return fileInfo;
            }
            catch (Exception ex)
            {
                Tools.WriteErrorEventLogEntry(ex);
            }

            // Null is returned on any failure, so callers must check for it.
            return null;
        }

        public static string GetFileText(string file_name)
        {
            try
            {
                var fileName = Path.Combine(CurrentPath, file_name);
                if (File.Exists(fileName))
                {
                    var rs = File.ReadAllText(fileName);
                    return string.IsNullOrEmpty(rs) ? string.Empty : rs;
                }

                // A missing file is logged as an error and gives an empty string, the same as an
                // empty file.
                WriteEventLogEntry(string.Format("File Not Found: {0}", fileName), true);
            }
            catch (Exception ex)
            {
                WriteErrorEventLogEntry(ex);
            }

            return string.Empty;
        }

        public static string GetAppSetting(string key, string errorDefault)
        {
            try
            {
                // A missing key returns null, not errorDefault; errorDefault is used only when
                // reading the configuration throws.
                return System.Configuration.ConfigurationManager.AppSettings.Get(key);
            }
            catch (Exception ex)
            {
                WriteEventLogEntry("Error reading app setting: " + key + ": " + ex.ToString(), true);
            }

            return errorDefault;
        }

        public static int GetAppSettingInt(string key, int errorDefault)
        {
            try
            {
                var valStr = GetAppSetting(key, errorDefault.ToString());

                int val;
                // "42" gives 42, while "4.2", an empty value or a missing key (null) fails to
                // parse and gives errorDefault.
                if (int.TryParse(valStr, out val))
                {
                    return val;
                }
            }
            catch (Exception ex)
            {
                WriteEventLogEntry("Error reading app setting: " + key + ": " + ex.ToString(), true);
            }

            return errorDefault;
        }
        
        public static List<string> GetAppSettingList(string key)
        {
            var value = GetAppSetting(key, "");
            var values = new System.Collections.Generic.List<string>();
            // Empty entries are kept: "a, b;;c" gives "a", "b", "", "c". A missing or blank
            // setting gives an empty list.
            if (!string.IsNullOrWhiteSpace(value)) { values.AddRange(value.Split(',',';','|','\r','\n').Select(s=>s.Trim())); }
            return values;
        }

        /// <summary>
        /// Matched against the trimmed, lower-cased text in ToBoolNullable.
        /// </summary>
        private static readonly string[] KNOWN_TRUE = new[] { "true", "t", "yes", "y", "1", "on" };
        private static readonly string[] KNOWN_FALSE = new[] { "false", "f", "no", "n", "0", "off" };

        public static bool GetAppSettingBool(string key, bool errorDefault)
        {
            // A missing key or text outside the known words gives errorDefault.
            return ToBoolNullable(GetAppSetting(key, null)) ?? errorDefault;
        }

        public static bool? ToBoolNullable(object input)
        {
            if (input == null) { return null; }
            if (input is bool) { return (bool)input; }

            // Any other object goes through its string form, so the integer 1 gives "1" and maps
            // to true, while 2 gives null.
            var text = string.Format("{0}", input).Trim().ToLower();
            if (string.IsNullOrEmpty(text)) { return null; }

            bool val;
            // Handles "true" and "false". The lists below add the other words, such as " YES "
            // becoming "yes" and then true.
            if (bool.TryParse(text, out val)) { return val; }

            if (KNOWN_TRUE.Contains(text)) { return true; }
            if (KNOWN_FALSE.Contains(text)) { return false; }

            return null;
        }
    }
}
