/*
 * Keeps one tray icon for the whole process and shows balloon notifications through it. Instance
 * creates it lazily under a lock, and the constructor makes it visible with the preferred
 * assembly's icon and name, falling back when there is none. Dispose hides and releases the icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TransformClipboard
{
  public class SysTrayBalloonTip : IDisposable
  {
    private static object LOCK_OBJECT = new object();
    private static SysTrayBalloonTip _Instance = null;
    private NotifyIcon NotificationIcon { get; set; }

    public static SysTrayBalloonTip Instance
    {
      get
      {
        lock (LOCK_OBJECT)
        {
          if (_Instance == null) { _Instance = new SysTrayBalloonTip(); }
          return _Instance;
        }
      }
    }
    private SysTrayBalloonTip()
    {
      lock (LOCK_OBJECT)
      {
        var asm = Tools.PreferredAssembly;
        NotificationIcon = new NotifyIcon()
        {
          Visible = true,
          Icon = asm == null ? default
                            : Icon.ExtractAssociatedIcon(asm.ManifestModule.FullyQualifiedName),
          Text = asm == null ? "Tool Tip" : asm.GetName().Name
        };
      }
    }
    public bool Visible { get { return NotificationIcon.Visible; } set { NotificationIcon.Visible = value; } }
    public string Text { get { return NotificationIcon.Text; } set { NotificationIcon.Text = value; } }
    /// <summary>
    /// Returns false instead of throwing when the balloon cannot be shown; the tip always uses the
    /// information icon.
    /// </summary>
    public bool ShowBalloonTip(int ms_duration, string title, string body)
    {
      try
      {
        NotificationIcon.ShowBalloonTip(ms_duration, title, body, ToolTipIcon.Info);
        return true;
      }
      catch (Exception) { }
      return false;
    }

    /// <summary>
    /// Hiding before disposing takes the icon out of the tray; each step swallows its own error so
    /// the second still runs.
    /// </summary>
    public void Dispose()
    {
      if (NotificationIcon != null)
      {
        try { NotificationIcon.Visible = false; } catch (Exception) { }
        try { NotificationIcon.Dispose(); } catch (Exception) { }
      }
      GC.SuppressFinalize(this);
    }
  }
}
