/*
 * Creates Windows shortcut (.lnk) files through the shell's COM link object. CreateShortcut checks
 * that the target exists and fills an IShellLink with the target path, its folder as working
 * directory, an icon, quoted arguments and a description. It then saves the link through the
 * object's IPersistFile view and returns the saved path. CreateDesktopShortcutToMe derives a name
 * and description from the running executable and its arguments, then calls CreateShortcut with
 * the desktop folder. Any failure inside CreateShortcut is logged and becomes an empty return
 * string, so callers test for that rather than catching.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace TransformClipboard
{
  public class ShortcutHelper
  {
    // CLSID_ShellLink from ShlGuid.h 
    [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
    public class ShellLink
    {
    }

    /// <summary>
    /// For an interface derived from IUnknown, the declaration order fixes the vtable slots. These
    /// methods must keep this order, with none inserted or removed, or calls reach the wrong native
    /// method.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
    internal interface IShellLink
    {
      void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, out IntPtr pfd, int fFlags);
      void GetIDList(out IntPtr ppidl);
      void SetIDList(IntPtr pidl);
      void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxName);
      void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
      void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cchMaxPath);
      void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
      void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cchMaxPath);
      void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
      void GetHotkey(out short pwHotkey);
      void SetHotkey(short wHotkey);
      void GetShowCmd(out int piShowCmd);
      void SetShowCmd(int iShowCmd);
      void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cchIconPath, out int piIcon);
      void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
      void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
      void Resolve(IntPtr hwnd, int fFlags);
      void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
    }

    /// <summary>
    /// Returns the full path of the saved shortcut, or an empty string when anything throws, such
    /// as a missing target file.
    /// </summary>
    public static string CreateShortcut( string folder, string name, string description, string full_target, string[] args)
    {
      try
      {
        if (string.IsNullOrEmpty(full_target) || !File.Exists(full_target))
        { throw new ArgumentException($"Invalid shortcut target: {full_target}"); }
        if (!Directory.Exists(folder)) { Directory.CreateDirectory(folder); }
        // The extension check ignores case, so "Tool.LNK" becomes "Tool", and ".lnk" is appended
        // again when the save path is built.
        if (name.ToLower().EndsWith(".lnk")) { name = name.Substring(0, name.Length - 4); }
        // A name that is empty, or that was only ".lnk", falls back to a timestamped name, written
        // without the separators that file names cannot hold.
        if (string.IsNullOrEmpty(name))
        { name = $"Shortcut to { Path.GetFileNameWithoutExtension(full_target)} at {DateTime.Now:yyyy-MM-dd HH.mm.ss}"; }

        var link = (IShellLink)new ShellLink();
        link.SetPath(full_target);
        link.SetWorkingDirectory(Path.GetDirectoryName(full_target));
        // An icon that cannot be set is not fatal; the shortcut is still saved without it.
        try
        {
          link.SetIconLocation(full_target, 0); // use the first icon in the file
        }
        catch (Exception) { }
        if (args != null && args.Any())
        {
          // Each argument loses any quote characters at its ends, blank ones are dropped, and the
          // rest are wrapped in quotes again, so inputs a b, an empty string and "c" give "a b"
          // "c".
          args = args.Select(s => s.Trim('"'))
                     .Where(s => !string.IsNullOrEmpty(s))
                     .Select(s => $"\"{s}\"")
                     .ToArray();

          if (args.Any())
          {
            link.SetArguments(string.Join(" ", args));
          }
        }
        if (!string.IsNullOrEmpty(description)) { link.SetDescription(description); }

        var save_loc = Path.Combine(folder, $"{name}.lnk");
        var file = (System.Runtime.InteropServices.ComTypes.IPersistFile)link;
        file.Save(save_loc, false);
        return save_loc;
      }
      catch (Exception ex)
      {
        Tools.WriteErrorEventLogEntry(ex); // Ignore it...
      }
      return string.Empty;
    }

    /// <summary>
    /// For TransformClipboard.exe with arguments Upper_Case and Trim, the shortcut is named
    /// "TransformClipboard UC Trim" and described as TransformClipboard "Upper_Case", "Trim". The
    /// arguments themselves go to CreateShortcut unchanged, which quotes them.
    /// </summary>
    public static string CreateDesktopShortcutToMe(params string[] args)
    {
      string full_target = Tools.CurrentExecutable;
      var name = Path.GetFileNameWithoutExtension(full_target);
      var sname = name;
      if (args != null && args.Any())
      {
        // Underscores count as spaces, so "a_b" becomes "a b" and is then reduced to "AB".
        // Consecutive, leading or trailing spaces yield no empty word.
        sname += " " +
          string.Join(" ",
                      args.Select(s => s.Trim('"').Replace("_", " "))
                          .Select(s => s.Contains(" ")
                                    ? string.Join("", s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(ss => ss.ToUpper()[0]))
                                    : s));
      }
      return ShortcutHelper.CreateShortcut(
                      Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                      sname,
                      $"{name} {string.Join(", ", args.Select(s => $"\"{s}\""))}",
                      full_target,
                      args
                    );
    }
  }
}
