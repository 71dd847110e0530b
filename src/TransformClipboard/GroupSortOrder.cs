/*
 * Describes a named group of transformers with a sort position and a display colour, and resolves
 * group codes to shared instances through a static cache. The first GetByCode call fills the cache
 * from Transformers/Groups.xml and merges in any system-generated groups made earlier through
 * GetSystemTranformerGroup. A code found in neither gets a new ad hoc group whose sort order
 * starts from DEFAULT_SORT_ORDER, while blank codes map to UNKNOWN_GROUP. Equality and hashing use
 * Code alone, so two instances with the same code compare equal.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using TransformClipboard.Serialization;

namespace TransformClipboard
{
    [Serializable]
    public class GroupSortOrder
    {
        public static class CannedGroups
        {
            public const string C_SHARP = "CODE_C_SHARP";
            public const string CHAR = "CHAR";
            public const string COUNT = "COUNT";
            public const string GRID = "GRID";
            public const string JAVA = "CODE_JAVA";
            public const string LINES = "LINES";
            public const string TO_FROM_LISTS = "TO_FROM_LISTS";
            public const string LISTS = "LISTS";
            public const string REMOVERS = "REMOVERS";
            public const string SQL = "CODE_SQL";
            public const string STRINGS = "STRINGS";
            public const string WEB = "WEB";
        }

        /// <summary>
        /// Read once during type initialization, with false when the setting is absent;
        /// DEFAULT_SORT_ORDER is then 999999.
        /// </summary>
        public static readonly bool UNKNOWN_GROUPS_TO_TOP = Tools.GetAppSettingBool("UNKNOWN_GROUPS_TO_TOP", false);
        private const string SYSTEM_ADDED_GROUP_PREFIX = "SYSGEN_";
        /// <summary>
        /// int.MinValue as sort order places Favorites ahead of every other group.
        /// </summary>
        public static readonly GroupSortOrder FAVORITES_GROUP = new GroupSortOrder("FAVORITES_GROUP", "Favorites", int.MinValue, Colors.Red);
        private static Dictionary<string, GroupSortOrder> _GetSystemTranformerGroup = new Dictionary<string, GroupSortOrder>();

        public static GroupSortOrder GetSystemTranformerGroup(string name)
        {
           return AppendSystemGeneratedGroup(name);
        }

        /// <summary>
        /// Static fields initialize in declaration order, so UNKNOWN_GROUPS_TO_TOP is already set
        /// when DEFAULT_SORT_ORDER is read here.
        /// </summary>
        public static readonly GroupSortOrder UNKNOWN_GROUP = new GroupSortOrder("", "", DEFAULT_SORT_ORDER, Colors.LightGray);

        /// <summary>
        /// if this is true and you select all transformers in groups are placed 
        /// in an top or bottom sort order 
        /// </summary>
        public static int DEFAULT_SORT_ORDER => UNKNOWN_GROUPS_TO_TOP ? 0 : 999999;

        public string Code { get; set; }
        public string DisplayName { get; set; }
        public int SortOrder { get; set; }
        public Color ForeColor { get; set; }

        public bool IsSystemAddedGroup
        {
            get
            {
                // A null Code is treated as empty and yields false.
                return (this.Code ?? "").StartsWith(SYSTEM_ADDED_GROUP_PREFIX);
            }
        }

        /// <summary>
        /// For JSON serialization only
        /// </summary>
        public GroupSortOrder()
            : this("", "", 0)
        {
        }

        public GroupSortOrder(string code, string displayName, int sortOrder)
            : this (code, displayName, sortOrder, Colors.Black)
        {
        }

        public GroupSortOrder(string code, string displayName, int sortOrder, Color foreColor)
        {
            this.Code = code;
            this.DisplayName = displayName;
            this.SortOrder = sortOrder;
            this.ForeColor = foreColor;
        }

        /// <summary>
        /// Returns an empty map when the file is missing, in which case Favorites is not added
        /// either. Otherwise Favorites is seeded first and each non-null group is stored under its
        /// normalized code, so a later entry with the same normalized code, Favorites included,
        /// replaces the earlier one.
        /// </summary>
        private static Dictionary<string, GroupSortOrder> LoadFromFile(FileInfo groupFile)
        {
            var dict = new Dictionary<string, GroupSortOrder>();

            if (groupFile == null || !groupFile.Exists)
            {
                return dict;
            }

            // default
            var lastSortOrder = 1;
            var tDeser = new XmlSerializationTools<GroupSortOrder[]>();
            GroupSortOrder[] groups = tDeser.Deserialize(groupFile, new GroupSortOrder[] { });

            dict[Tools.NormalizeString(FAVORITES_GROUP.Code)] = FAVORITES_GROUP;
            foreach (var g in groups)
            {
                if (g != null)
                {
                    if (g.SortOrder == 0)
                    {
                        // Groups without an order are numbered in file order starting at 2, e.g.
                        // three such groups get 2, 3 and 4; stored orders are kept, and every
                        // loaded group is recoloured black.
                        g.SortOrder = ++lastSortOrder;
                    }
                    g.ForeColor = Colors.Black;
                    dict[Tools.NormalizeString(g.Code)] = g;
                }
            }

            return dict;
        }

        private static volatile int AdHocGroupAdds = 0;

        private static int SystemGroupCount = 0;
        private static GroupSortOrder AppendSystemGeneratedGroup(string name)
        {
            // The first request for a name creates a blue group with sort order 100000000,
            // 100000001 and so on in order of first request; later requests for the same
            // normalized name return the cached instance.
            var code = SYSTEM_ADDED_GROUP_PREFIX + Tools.NormalizeString(name);
            if(_cache.TryGetValue(code, out var result) && result != null)
            {
                return result;
            }
            result = new GroupSortOrder(code, name + " (System Generated)", 100000000 + SystemGroupCount++, Colors.Blue);
            _cache[code] = result;

            return result;
        }

        private static Dictionary<string, GroupSortOrder> _cache = new Dictionary<string, GroupSortOrder>();
        private static bool _fileLoaded = false;
        public static GroupSortOrder GetByCode(string code)
        {
            if(string.IsNullOrWhiteSpace(code))
            {
                return UNKNOWN_GROUP;
            }
            // The file is loaded on the first lookup by code; system groups made before it are
            // kept.
            if (!_fileLoaded)
            {
                // Entries already in the cache overwrite same-keyed entries read from the file
                // before the merged map replaces the cache.
                lock(_cache)
                {
                    var loaded = LoadFromFile(new FileInfo(Tools.GetAppRelativePath("./Transformers/Groups.xml")));
                    foreach (var pair in _cache)
                        loaded[pair.Key] = pair.Value;
                    _cache = loaded;
                    _fileLoaded = true;
                }
            }

            // The code is tried as given first, then in normalized form, since file entries and ad
            // hoc groups are keyed by normalized code.
            if (_cache.TryGetValue(code, out var result) && result != null)
            {
                return result;
            }

            var normalized = Tools.NormalizeString(code);
            if(!_cache.TryGetValue(normalized, out result))
            { 
                // The stored code is normalized, while the display name keeps the caller's text.
                // With the default setting the first ad hoc group gets 999999 + 1 = 1000000, the
                // next 1000001. A code that already carries the system prefix is coloured gray.
                result = new GroupSortOrder(normalized, code, DEFAULT_SORT_ORDER + (++AdHocGroupAdds), normalized.StartsWith(SYSTEM_ADDED_GROUP_PREFIX) ? Colors.Gray: Colors.Black);
                _cache[normalized] = result;
            }
        
            return result ?? UNKNOWN_GROUP;
        }

        public static int GetSortOrder(string code)
        {
            return GetByCode(code).SortOrder;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var group = obj as GroupSortOrder;
            if (group == null)
            {
                return false;
            }

            // Only Code is compared; display name, sort order and colour are ignored.
            return this.Code == group.Code;
        }

        public override int GetHashCode()
        {
            // Hashes the same field Equals compares, so equal groups land in the same dictionary
            // bucket.
            return this.Code.GetHashCode();
        }
    }
}
