/*
 * Reflection helpers: cached lists of loaded assemblies and their exported types, lookups of
 * types, members and attributes, member value access, and reading an assembly's build timestamp
 * from its PE header. The assembly and type caches fill lazily under one shared lock, and the type
 * list is built from the assembly list. ClearCache empties both caches and the cached compile
 * date, so the next read rebuilds them from the assemblies loaded at that time. Both cache getters
 * return a new array each time, so changing a returned array leaves the cache untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Toolkit
{
    public class Reflector
    {
        /// <summary>
        /// Returned when a compile date can't be read; its Kind is Utc, so the ToUniversalTime call
        /// in the fallback leaves it unchanged.
        /// </summary>
        public static readonly DateTime ERROR_DATE = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Guards the caches. The getters call each other and themselves while holding it, which
        /// works because lock is re-entrant for the same thread.
        /// </summary>
        private static object LOCK_OBJECT = new object();

        private static readonly Regex[] AssembliesToIgnore =
        {
            new Regex(@"Microsoft.VisualStudio.", RegexOptions.IgnoreCase)
        };

        private static List<Assembly> _AllAssembly = null;

        private static List<Type> _AllType = null;

        /// <summary>
        /// Not reset by ClearCache; being public, it can be set directly, and EntryAssemblyName
        /// then returns that value.
        /// </summary>
        public static string _EntryAssemblyName = null;

        /// <summary>
        /// Only resets the fields; the next read of each property rebuilds its value.
        /// </summary>
        public static void ClearCache()
        {
            lock (LOCK_OBJECT)
            {
                try
                {
                    _AllType = null;
                }
                catch { }

                try
                {
                    _AllAssembly = null;
                }
                catch { }

                try
                {
                    _CurrentAssemblyCompileDateUTC = null;
                }
                catch { }
            }
        }

        public static Assembly[] AllAssembly
        {
            get
            {
                if (_AllAssembly == null)
                {
                    lock (LOCK_OBJECT)
                    {
                        _AllAssembly = new List<Assembly>();
                        Assembly[] asbs = AppDomain.CurrentDomain.GetAssemblies();
                        // The walk goes from last to first, but the final order comes from the
                        // sort by name below.
                        for (int i = (asbs.Length - 1); i >= 0; i--)
                        {
                            try
                            {
                                Assembly asb = asbs[i];

                                if (asb == null || asb.ManifestModule.Name == null)
                                {
                                    continue;
                                }

                                if (AssembliesToIgnore.Any(a => a.IsMatch(asb.ManifestModule.Name)))
                                {
                                    continue;
                                }

                                // Only assemblies with at least one public type are kept; any
                                // assembly that throws while being examined is skipped.
                                if (asb.GetExportedTypes().Length > 0)
                                {
                                    _AllAssembly.Add(asb);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        try
                        {
                            // Sorting by simple name makes the order independent of load order; if
                            // the sort throws, the list is still cached in whatever order it
                            // holds.
                            _AllAssembly.Sort((a1, a2) =>
                            {
                                if (a1 == null || a2 == null)
                                {
                                    return 0;
                                }
                                return a1.GetName().Name.CompareTo(a2.GetName().Name);
                            });
                        }
                        catch (Exception)
                        {
                        }
                        return _AllAssembly.ToArray();
                    }   //  lock
                }   //  if
                else
                {
                    lock (LOCK_OBJECT)
                    {
                        // ClearCache may have run since the check above; the list is then rebuilt.
                        return _AllAssembly != null ? _AllAssembly.ToArray() : AllAssembly;
                    }   //  lock
                }   //  else
            }   //  get
        }   //  allAssembly

        public static Type[] AllExportedTypes
        {
            get
            {
                // Types follow the name order of AllAssembly; an assembly that fails to list its
                // types adds nothing.
                if (_AllType == null)
                {
                    lock (LOCK_OBJECT)
                    {
                        _AllType = new List<Type>();
                        foreach (Assembly asb in AllAssembly)
                        {
                            try
                            {
                                _AllType.AddRange(asb.GetExportedTypes());
                            }
                            catch { }
                        }
                        return _AllType.ToArray();
                    }   //  lock
                }   //  if
                else
                {
                    lock (LOCK_OBJECT)
                    {
                        // ClearCache may have run since the check above; the list is then rebuilt.
                        return _AllType != null ? _AllType.ToArray() : AllExportedTypes;
                    }   //  lock
                }   //  else
            }   //  get
        }   //  allExportedTypes

        public static string EntryAssemblyName
        {
            get
            {
                if (_EntryAssemblyName == null)
                {
                    lock (LOCK_OBJECT)
                    {
                        _EntryAssemblyName = Assembly.GetEntryAssembly().GetName().Name;
                    }   //  lock
                }   //  if
                return _EntryAssemblyName;
            }   //  get
        }   //  func

        /// <summary>
        /// Matches ty itself, its subclasses and, when ty is an interface, types implementing it
        /// directly or through a base. Types in excludedTypes are dropped, and a null excludedTypes
        /// means no exclusions.
        /// </summary>
        public static Type[] GetAllExportedTypesOf(Type ty, params Type[] excludedTypes)
        {
            if (excludedTypes == null)
            {
                excludedTypes = new Type[0];
            }

            return AllExportedTypes
                .Where(t =>
                    (
                        t == ty ||
                        t.IsSubclassOf(ty) ||
                        t.GetInterfaces().Contains(ty)
                    ) &&
                    !excludedTypes.Contains(t)
                )
                .ToArray();
        }   //  func

        /// <summary>
        /// Gives what default(T) would give for a runtime type: 0 for int, false for bool, null for
        /// string or any class.
        /// </summary>
        public static object GetDefaultForType(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }   //  if
            return null;
        }   //  func

        /// <summary>
        /// Reads a property, a field or the result of running a parameterless method on container.
        /// Any other member kind, a method with parameters, or a null argument gives null, which
        /// looks the same as a null value. Static members also need a non-null container here.
        /// </summary>
        public static object GetValue(MemberInfo mi, object container)
        {
            if (mi == null || container == null)
            {
                return null;
            }   //  if

            if (mi is PropertyInfo)
            {
                return ((PropertyInfo)mi).GetValue(container);
            }
            else if (mi is FieldInfo)
            {
                return ((FieldInfo)mi).GetValue(container);
            }
            else if (mi is MethodInfo)
            {
                MethodInfo methInfo = mi as MethodInfo;
                if (methInfo != null && methInfo.GetParameters().Length == 0)
                {
                    return methInfo.Invoke(container, null);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes properties and fields only and returns false for other member kinds. Exceptions
        /// from the reflection call, such as a property without a setter or a value of the wrong
        /// type, are not caught.
        /// </summary>
        public static bool SetValue(MemberInfo mi, object container, object value)
        {
            if (mi == null || container == null)
            {
                return false;
            }   //  if

            if (mi is PropertyInfo)
            {
                ((PropertyInfo)mi).SetValue(container, value);
                return true;
            }
            else if (mi is FieldInfo)
            {
                ((FieldInfo)mi).SetValue(container, value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches T's public properties and returns the declared spelling; for example,
        /// "username" gives "UserName" when ignoreCase is true. No match gives an empty string.
        /// </summary>
        public static string GetPropertyNameOrBlank<T>(string prop_name, bool ignoreCase = true)
        {
            var property = typeof(T).GetProperties().FirstOrDefault(p => String.Compare(p.Name, prop_name, ignoreCase) == 0);
            return property?.Name ?? String.Empty;
        }

        /// <summary>
        /// () =&gt; person.Age gives "Age". Any member access is accepted, fields included; a body
        /// that is not a member access, such as a method call, gives an empty string.
        /// </summary>
        public static string GetPropertyNameOrBlank<T>(System.Linq.Expressions.Expression<Func<T>> propertyLambda)
        {
            System.Linq.Expressions.MemberExpression me = propertyLambda.Body as System.Linq.Expressions.MemberExpression;

            if (me == null || me.Member == null)
            {
                return String.Empty;
            }

            return me.Member.Name;
        }

        /// <summary>
        /// One entry per lambda in the same order, with empty strings kept for lambdas that are not
        /// member accesses.
        /// </summary>
        public static List<string> GetPropertyNames<T>(params System.Linq.Expressions.Expression<Func<T>>[] propertyLambdas)
        {
            List<string> list = new List<string>();
            if (propertyLambdas == null || !propertyLambdas.Any())
            {
                return list;
            }

            foreach (var pLambda in propertyLambdas)
            {
                list.Add(GetPropertyNameOrBlank(pLambda));
            }

            return list;
        }

        /// <summary>
        /// Gets the compile date (MSDN: "Undocumented, yet reliable way of getting the time the currently executing method was compiled")
        ///     The 60 constant is the offset to the PE file format.
        ///     The 8 constant is the offset from the start of the linker timestamp to the beginning of the PE file format.
        ///     This works for most framework classes. 
        /// </summary>
        /// <returns>UTC DateTime - The compile time of the calling assembly.</returns>
        private static DateTime? _CurrentAssemblyCompileDateUTC = null;

        /// <summary>
        /// Caches the date of whichever assembly calls this getter first, so later callers from
        /// other assemblies get that same date until ClearCache. A failed read caches ERROR_DATE
        /// instead of retrying.
        /// </summary>
        public static DateTime CurrentAssemblyCompileDateUTC
        {
            get
            {
                if (!_CurrentAssemblyCompileDateUTC.HasValue)
                {
                    _CurrentAssemblyCompileDateUTC = GetAssemblyCompileDateUTC(Assembly.GetCallingAssembly());
                }   //  if
                return _CurrentAssemblyCompileDateUTC ?? ERROR_DATE;
            }   //  def: CurrentAssemblyCompileDateUTC
        }   //  func: CurrentAssemblyCompileDateUTC

        /// <summary>
        /// On failure this gives ERROR_DATE converted to local time, not ERROR_DATE itself.
        /// </summary>
        public static DateTime GetAssemblyCompileDate(Assembly asb)
        {
            return GetAssemblyCompileDateUTC(asb, ERROR_DATE).ToLocalTime();
        }   //  func: GetAssemblyCompileDate

        public static DateTime GetAssemblyCompileDateUTC(Assembly asb)
        {
            return GetAssemblyCompileDateUTC(asb, ERROR_DATE);
        }   //  func: GetAssemblyCompileDateUTC

        /// <summary>
        /// Only 2048 bytes are read, so a header offset pointing past them falls to errorDefault;
        /// so does an assembly without a file location. Example: if the int at offset 60 is 128,
        /// the int at bytes 136 to 139 is taken as seconds since the Unix epoch.
        /// </summary>
        public static DateTime GetAssemblyCompileDateUTC(Assembly asb, DateTime errorDefault)
        {
            try
            {
                var buffer = new byte[2048];
                using (var stream = new System.IO.FileStream(asb.Location, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    stream.Read(buffer, 0, 2048);
                }   //  using

                var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                dt = dt.AddSeconds(BitConverter.ToInt32(buffer, BitConverter.ToInt32(buffer, 60) + 8));
                return dt;
            }   //  try
            catch
            {                
            }   //  catch

            return errorDefault.ToUniversalTime();
        }   //  func: GetAssemblyCompileDateUTC

        /// <summary>
        /// Maps each public member to its attributes whose type is exactly T; attributes of types
        /// derived from T are not included. Members with no match are left out, and a null type
        /// gives an empty dictionary.
        /// </summary>
        public static Dictionary<MemberInfo, T[]> GetAttributesByTag<T>(Type target_class) where T : Attribute
        {
            Dictionary<MemberInfo, T[]> dict = new Dictionary<MemberInfo, T[]>();
            if (target_class == null)
            {
                return dict;
            }

            foreach (MemberInfo mi in target_class.GetMembers())
            {
                var tags = mi.GetCustomAttributes()                             //  Attribute[]
                    .Where(ca => ca.GetType() == typeof(T))                     //  Attribute[] -> Attribute[] (with given type and not for auto-impl proerty backup-fields)
                    .Select(ca => ca as T)                                      //  Attribute[] -> T[]
                    .Where(ca => ca != null);                                   //  Remove null casts
                if (tags != null && tags.Any())
                {
                    dict[mi] = tags.ToArray();
                }   //  if
            }   //  foreach

            return dict;
        }   //  func: GetAttributesByTag

        /// <summary>
        /// Keeps the first matching attribute per member, in the order GetCustomAttributes returns
        /// them.
        /// </summary>
        public static Dictionary<MemberInfo, T> GetFirstAttributesByTag<T>(Type target_class) where T : Attribute
        {
            Dictionary<MemberInfo, T> dict = new Dictionary<MemberInfo, T>();
            foreach (var kvp in GetAttributesByTag<T>(target_class))
            {
                if (kvp.Value != null && kvp.Value.Any())
                {
                    dict[kvp.Key] = kvp.Value[0];
                }
            }   //  foreach
            return dict;
        }   //  func: GetFirstAttributesByTag

        /// <summary>
        /// Uses the same exact-type match for a single property, and returns null for a null
        /// property or when it has no such attribute.
        /// </summary>
        public static T GetFirstAttribute<T>(PropertyInfo pi) where T : Attribute
        {
            if (pi == null)
            {
                return null;
            }   //  if

            return pi.GetCustomAttributes()
                .Where(ca => ca.GetType() == typeof(T))                     //  Attribute[] -> Attribute[] (with given type and not for auto-impl proerty backup-fields)
                .Select(ca => ca as T)                                      //  Attribute[] -> T[]
                .Where(ca => ca != null)                                    //  Remove null casts
                .FirstOrDefault();
        }   //  func: GetFirstAttribute

        /// <summary>
        /// Keys are plain member names, so the result can be looked up with a string such as
        /// nameof(SomeProperty).
        /// </summary>
        public static Dictionary<string, T[]> GetNamedPropertyAttributesByTag<T>(Type target_class) where T : Attribute
        {
            // Overloaded methods share a name, so the attributes of all members of one name are
            // joined under it.
            return GetAttributesByTag<T>(target_class)
                .GroupBy((kvp) => kvp.Key.Name)
                .ToDictionary(
                    (g) => g.Key,
                    (g) => g.SelectMany((kvp) => kvp.Value).ToArray()
                );
        }   //  func: GetNamedPropertyAttributesByTag
    }   //  class
}
