/*
 * Runs the main transformer window as a thin view over MainWindowVM. The constructor reads
 * command-line switches to decide whether the debug row shows and whether in-line tests run. It
 * also routes view-model alerts to message boxes and wires up drag-drop and focus handlers.
 * Button, drop and key events mostly forward straight to the view model, passing this window where
 * the view model needs it. Apply and quit hide the window through the dispatcher first, and the
 * view model is disposed when the window closes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using TransformClipboard.Transformers;
using TransformClipboard.Properties;

namespace TransformClipboard
{
  public partial class MainWindow : Window
  {
    public MainWindowVM VM { get; set; }
    private HelpHelper helpHelper { get; set; }
    /// <summary>
    /// The help dialog and BringWindowToFocus both restore Topmost to this value, so changing it
    /// affects both.
    /// </summary>
    private readonly bool TopMostDefault = true;

    public MainWindow()
    {
      InitializeComponent();
      var cld = new Toolkit.CommandLineDictionary(true);
      // TEST implies DEBUG: it shows the debug row and also runs the in-line unit tests below,
      // while DEBUG alone only shows the row.
      bool debug_on = cld.ContainsKey("TEST");
      DebugVisible = debug_on || cld.ContainsKey("DEBUG");

      // DebugVisible is set before the view model is built because it is passed into the
      // constructor, and its setter needs the grid from InitializeComponent.
      DataContext = VM = new MainWindowVM(DebugVisible);
      helpHelper = new HelpHelper(VM);
      // Alerts arrive already formatted, so their text is shown as it is.
      VM.Subscribe(Toolkit.Alerter.AlertType.Info, (s, p) => { MessageBox.Show(this, s, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk); }, Toolkit.Alerter.AlertOptions.None);
      VM.Subscribe(Toolkit.Alerter.AlertType.Warn, (s, p) => { MessageBox.Show(this, s, "Warn", MessageBoxButton.OK, MessageBoxImage.Exclamation); });
      VM.Subscribe(Toolkit.Alerter.AlertType.Error, (s, p) => { MessageBox.Show(this, s, "Error", MessageBoxButton.OK, MessageBoxImage.Hand); });
      Topmost = TopMostDefault;
      // Disposes the view model on any close path, including the title-bar button, not only
      // through DoQuit.
      Closing += (o, e) => { VM.Dispose(); };
      VM.PropertyChanged += (o, e) =>
      {
        switch (e?.PropertyName)
        {
          // A change to Preview pulls this window back to the front so the new preview is visible.
          case "Preview":
            BringWindowToFocus(this);
            break;
        }
      };
      var tranformerCount = VM.TranformerCount;
      Title = $"{MainWindowVM.AppTitle} - {tranformerCount} Transformers";
      // Grows the window by 2 units per transformer, so 25 transformers add 50. Zero transformers,
      // or 40 or more (adjust of 80 or more), leave the height unchanged.
      var adjust = 2 * tranformerCount;
      if ((adjust > 0) && (adjust < 80))
      {
        Height += adjust;
      }
      if (debug_on)
      {
        var testResults = InLineUnitTest.TestAll(VM.ActiveTransformers);
        // Keeps only failing results, sorted case-insensitively by transformer name and then by
        // test name.
        var badTestResults = testResults.Where(t => !t.IsPass).OrderBy(t => t.TransformerName?.ToLower()).ThenBy(t => t.TestName.ToLower()).ToArray();
        var sb = new StringBuilder();
        sb.AppendLine($"{testResults}");
        foreach (var r in badTestResults)
        {
          sb.AppendLine(" ");
          sb.AppendLine(r.ResultMessage);
        }

        VM.Debug($"{sb}");
      }
      TransformerListBox.GotKeyboardFocus +=
        (o, e) =>
        {
          // Whenever the list gains keyboard focus, the event is marked handled and the window is
          // re-activated.
          e.Handled = true;
          BringWindowToFocus(this);
        };
      TransformerListBox.AllowDrop = true;
      TransformerListBox.Drop += TransformerListBox_Drop;
      // Handling PreviewDragOver stops the text box's own text drag handling from rejecting the
      // drop, so dropped files reach the Drop handler.
      PreviewTextbox.PreviewDragOver += (s, e) => { e.Handled = true; };
      PreviewTextbox.AllowDrop = true;
      PreviewTextbox.Drop += PreviewTextbox_Drop;
    }

    /// <summary>
    /// Returns the dropped file paths, or an empty array for a null event, non-file data or an
    /// empty list, so callers only need to check Length.
    /// </summary>
    private string[] getDroppedFiles(DragEventArgs e)
    {
      if (e == null || e.Data == null || !e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        return new string[] { };
      }
      var dd = (string[])e.Data.GetData(DataFormats.FileDrop);
      return (dd == null || dd.Length == 0) ? new string[] { } : dd;
    }

    private void TransformerListBox_Drop(object sender, DragEventArgs e)
    {
      string[] dd = getDroppedFiles(e);
      if (dd.Length == 0)
      {
        // Drops that are not files only raise a warning.
        VM.Warn("Unknown Drop Type");
        return;
      }
      try
      {
        VM.HandleDroppedTransformer(dd);
        BringWindowToFocus(this);
      }
      catch (Exception ex)
      {
        // Failures while loading a dropped transformer go to the view model instead of escaping
        // the drop handler.
        VM.IgnoreException(ex);
      }
    }

    private void PreviewTextbox_Drop(object sender, DragEventArgs e)
    {
      string[] dd = getDroppedFiles(e);
      // Unlike the list drop, an empty array is passed on as is, and the view model decides what
      // to do with it.
      VM.HandleDroppedTextFiles(this, dd);
      BringWindowToFocus(this);
    }

    private void Transformer_RightClick(object sender, MouseButtonEventArgs e)
    {
      // Only a CheckBox sender is mapped back to its transformer; any other sender is ignored.
      if (sender == null || !(sender is CheckBox)) { return; }
      var t = ListBoxTransformerItem.GetTransformerFromUI((CheckBox)sender);
      VM.HandleTransformerExport(this, t);
    }

    private bool _DebugVisible = true;

    public bool DebugVisible
    {
      get { return _DebugVisible; }
      set
      {
        // A hidden debug row collapses to zero height, and a shown one takes a star share of the
        // grid.
        DebugRow.Height = value ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        _DebugVisible = value;
      }
    }

    /// <summary>
    /// Restores a minimized window, toggles Topmost around BringIntoView, then focuses and
    /// activates the window.
    /// </summary>
    private void BringWindowToFocus(Window win)
    {
      if (win.WindowState == WindowState.Minimized)
        win.WindowState = WindowState.Normal;
      // set the window always on top because SetForeground is not guaranteed, then set back to before. 
      // SetForeground may sometimes doesn't earn the focus by design.
      bool topmost = win.Topmost;
      win.Topmost = TopMostDefault;  // important
      win.BringIntoView();
      win.Topmost = topmost;  // important
      win.Focus();
      win.Activate();         // important
    }

    private void ShowHideWindow(bool show)
    {
      if (this == null) { return; }
      // Runs synchronously on the window's dispatcher, so a caller on another thread waits until
      // the show or hide has finished.
      Dispatcher.Invoke(() =>
      {
        try
        {
          ShowInTaskbar = show;
        }
        catch (Exception)
        { /* do nothing, trying to resolve focus/activation issues with shortcut */ }
        if (show)
        {
          Show();
          BringWindowToFocus(this);
          UpdateLayout();
        }
        else
        {
          Hide();
        }
      });
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
      DoQuit();
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      base.OnClosing(e);
    }

    /// <summary>
    /// Hides the window first, then hands shutdown to the view model.
    /// </summary>
    private void DoQuit()
    {
      ShowHideWindow(false);
      VM.Quit();
    }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
      VM.Reset();
    }

    private void Help_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // The dialog is 80% of the main window's height, and its HTML comes from HelpHelper.
        var hw_wnd = new HelpWindow() { HelpHtml = helpHelper.GetHelpText(), Height = Height * .8 };
        Topmost = false; // let the other window go on top once... shows...
        hw_wnd.Topmost = true;
        hw_wnd.ShowDialog();
      }
      finally
      {
        // Restored in finally, so the main window gets Topmost back even if building or showing
        // the dialog throws.
        Topmost = TopMostDefault;
      }
    }

    private void Apply_Click(object sender, RoutedEventArgs e)
    {
      ShowHideWindow(false);
      // Apply receives DoQuit as a callback. A false return means the callback will not run, so
      // the window is shown again and DoQuit is called here.
      if (!VM.Apply(DoQuit))
      {
        // nothing happened, so autoclose needs to be handled manually:
        ShowHideWindow(true);
        DoQuit();
      }
    }

    private void Shortcut_Click(object sender, RoutedEventArgs e)
    {
      var sc = VM.CreateShortcut();
      // The confirmation appears only if the returned path exists on disk; otherwise nothing is
      // shown.
      if (File.Exists(sc))
      {
        MessageBox.Show($"A shortcut has been created on your Desktop. When run, the transformations selected will be processed in order against what is in your clipboard without opening the actual Transform Clipboard application. The a notification in the system tray will alert you when the transfomration is complete.\n\nShortcut Name:\n\"{Path.GetFileNameWithoutExtension(sc)}\"", "Shortcut Created", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
    }

    private void Window_TextInput(object sender, TextCompositionEventArgs e)
    {
      // Each typed character goes to the view model's filter, and the list layout is refreshed
      // right after.
      VM.FilterListItems(e.TextComposition.Text);
      TransformerListBox.UpdateLayout();
    }

    private void Header_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      var lbti = ListBoxTransformerItem.GetListBoxTransformerItemFromUI(sender, false);
      if (lbti == null) { return; }
      // A header click does something only on the visible favorites header, and clearing needs an
      // OK confirmation.
      if (lbti.IsHeaderVisible && lbti.IsFavorite)
      {
        var r = MessageBox.Show("Are you sure you want to clear your favorites list?", "Confirm Clearing Favorites?", MessageBoxButton.OKCancel);
        if (r == MessageBoxResult.OK)
        {
          VM.ResetFavorites();
        }
      }
    }

    private void DebugBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Double-clicking the debug box asks the view model to dump its debug log.
      VM.DumpDebugLog();
    }

    private void Install_Click(object sender, RoutedEventArgs e)
    {
      new InstallerVM(this).Install();
    }

    private void Uninstall_Click(object sender, RoutedEventArgs e)
    {
      // Each click builds a new InstallerVM around this window.
      new InstallerVM(this).Uninstall(true);
    }
  }
}
