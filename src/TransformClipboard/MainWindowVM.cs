/*
 * Backs the main window of a tool that runs chains of text transformers over the clipboard.
 * Selection changes on any transformer row and clipboard changes seen by the clipboard monitor
 * both raise a change for Preview, and each read of Preview reruns the selected transformers over
 * the current clipboard text. Apply and ApplyByHash write the result back to the clipboard, count
 * the selected transformers in the favorites store, show a balloon tip and then run the caller's
 * follow-up action from a one-shot timer. Every transform goes through Transform(string, ...),
 * which holds a static lock and leaves LastTransformedNames and ClipboardFormat describing the
 * last run. The same list also serves dropped transformer files, batch transforms of dropped text
 * files, export, key-by-key filtering and desktop shortcuts, and Dispose releases the monitor,
 * balloon tip, temp files and timers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Text;
using System.Threading;
using Toolkit;
using ClipboardAssist;
using Timer = System.Timers.Timer;

namespace TransformClipboard
{
    /// <summary>
    /// Quit calls Dispose before scheduling shutdown, so Dispose is the single teardown path for
    /// the monitor, tip, temp files and timers this instance owns.
    /// </summary>
    public class MainWindowVM : NotifyBase, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every instance. Transform holds it for a whole run so two
        /// runs, such as a clipboard-triggered preview and an Apply, cannot interleave their
        /// LastTransformedNames and ClipboardFormat updates.
        /// </summary>
        static Object LOCK_OBJECT = new Object();


        public static readonly int BalloonTipShowMs = Tools.GetAppSettingInt("BALLOON_TIP_MS", 3000);
        /// <summary>
        /// The setting is in KB and is multiplied to a character count that Preview compares with
        /// ClipboardText.Length; the default 2048 gives 2,097,152. A setting of 0 or less gives 0
        /// or less, which Preview treats as no limit.
        /// </summary>
        public static readonly int PreviewCutOffLength = Tools.GetAppSettingInt("PREVIEW_CUTOFF_KB", 2 * 1024) * 1024;// 2Mb
        private const int MAX_CLIPBOARD_WAIT_SEC = 2;
        /// <summary>
        /// Use counts keyed by transformer Hash; UpdateFavorites adds to them and
        /// AppendFavoritesToTop orders the favorites rows from them.
        /// </summary>
        private readonly Favorites fav = new Favorites("Favorites.json");
        public ObservableCollection<ListBoxTransformerItem> Transformers { get; private set; }
        public static string AppTitle { get { return string.Format("Transform Clipboard {0}", Assembly.GetEntryAssembly().GetName().Version.ToString(2)); } }
        /// <summary>
        /// Selection is not considered here: items of either transformer type whose transformer is
        /// Enabled are returned, null items are skipped, and a new list is built on each read,
        /// empty before Transformers is loaded.
        /// </summary>
        public List<TextTransformerBase> ActiveTransformers
        {
            get
            {
                if (Transformers == null)
                {
                    return new List<TextTransformerBase>();
                }
                return Transformers
                    .Where(lbi => lbi != null && (lbi.ItemType == ListBoxTransformerItem.ListBoxItemType.TRANSFORMER || lbi.ItemType == ListBoxTransformerItem.ListBoxItemType.INVISIBLE_TRANSFORMER) && lbi.Transformer.Enabled)
                    .Select(lbi => lbi.Transformer)
                    .ToList();
            }
        }
        /// <summary>
        /// Each added item gets the same SelectionChanged handler as loaded ones, so toggling it
        /// refreshes the preview; Transformers must already exist, which the constructor ensures
        /// through LoadTransformers.
        /// </summary>
        public void AddTransformers(List<ListBoxTransformerItem> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                item.OnSelectChange += SelectionChanged;
                Transformers.Add(item);
            }
        }
        /// <summary>
        /// Counts ActiveTransformers, not visible or selected rows, and rebuilds that list on every
        /// read.
        /// </summary>
        public int TranformerCount { get { return ActiveTransformers.Count(); } }

        public int SelectedCount
        {
            get
            {
                try
                {
                    // Any exception here, such as Transformers not yet set, makes the count 0,
                    // which HandleDroppedTextFiles treats as nothing selected.
                    return Transformers.Where(t => t.IsSelected).Count();
                }
                catch (Exception ex)
                {
                    IgnoreException(ex);
                }
                return 0;
            }
        }

        public string ClipboardText
        {
            get
            {
                try
                {
                    string text;
                    int iMaxAttempts = 20;
                    // The first read plus up to 20 retries 100 ms apart, so a locked clipboard can
                    // block the caller for about two seconds before giving up.
                    while (!TryGetClipboardText(out text) && iMaxAttempts > 0)
                    {
                        Debug("Error reading clipboard.  Possible synchronization error.  Waiting to try again ({0}).", iMaxAttempts);
                        iMaxAttempts--;
                        Thread.Sleep(100);
                    }
                    // On the last failure TryGetClipboardText has left text as "", so callers get
                    // an empty string rather than null.
                    return text ?? string.Empty;
                }
                catch (Exception ex)
                {
                    Tools.WriteErrorEventLogEntry(ex);
                    Debug("Error reading from clipboard.  Check windows event log.");
                }
                return "";
            }
            set
            {
                try
                {
                    // Writes in the format chosen by the last transformer that ran; a failed write
                    // is logged, not thrown, so Apply still reports success.
                    Clipboard.SetText(value, ClipboardFormat);
                }
                catch (Exception ex)
                {
                    Tools.WriteErrorEventLogEntry(ex);
                    Debug("Error writing to clipboard.  Check windows event log.");
                }
            }
        }
        /// <summary>
        /// Gets the clip board text.
        /// </summary>
        /// <param name="clipboardText">The clipboard text.</param>
        /// <returns>bool.</returns>
        bool TryGetClipboardText(out string clipboardText)
        {
            // Assigned before the call so the out value is defined even when GetText throws and
            // false is returned.
            clipboardText = "";
            try
            {
                clipboardText = Clipboard.GetText();
                return true;
            }
            catch (Exception ex)
            {
                Tools.WriteErrorEventLogEntry(ex);
                Debug("Error reading from clipboard.  Check windows event log.");
            }
            return false;
        }

        /// <summary>
        /// The preview of the transformed text.
        /// </summary>
        public string Preview
        {
            get
            {
                // The clipboard is read once for this length check and again inside Transform.
                // Example: with the default limit, 3,000,000 characters sets AlertText and returns
                // "" without running any transformer.
                if ((PreviewCutOffLength <= 0) || (ClipboardText.Length < PreviewCutOffLength))
                {
                    AlertText = string.Empty;
                    // Reading Preview runs the full transform chain, so each DoPreview makes a
                    // bound view rerun every selected transformer.
                    return Transform();
                }
                else
                {
                    AlertText = "Preview Disabled (Too Big)";
                    return "";
                }
            }
        }
        // Transient properties follow
        StringBuilder debugSB = new StringBuilder();
        public string DebugText
        {
            get { return this.debugSB.ToString(); }
        }
        /// <summary>
        /// Appends the text to the debug log, and sent to windows trace log
        /// If called with no parameters, only clears.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">The arguments.</param>
        public void DebugTextAppend(string message, params object[] args)
        {
            // A null message is the clear signal; Reset uses it by calling with null.
            if (message == null)
            {
                debugSB.Clear();
            }
            else
            {
                // Formatting only happens when arguments are given, so a message holding braces
                // but no arguments is kept as written.
                if ((args != null) && (args.Length > 0))
                {
                    message = string.Format(message, args);
                }
                debugSB.Insert(0, message + Environment.NewLine);
            }
            // Raised after both clearing and appending so a bound debug view always shows the
            // current log.
            OnPropertyChanged(nameof(DebugText));
        }

        private string _AlertText = "";
        public string AlertText
        {
            get { return this._AlertText; }
            set
            {
                if (this._AlertText != value)
                {
                    this._AlertText = value;
                    this.OnPropertyChanged(nameof(AlertText));
                }
            }
        }

        private bool _Working;
        public bool Working
        {
            get { return this._Working; }
            // Setting Working also sets ControlsEnabled to the opposite value, so controls are
            // disabled while a transform or reset runs; both raise changes only on an actual
            // change.
            set
            {
                if (this._Working != value)
                {
                    this._Working = value;
                    ControlsEnabled = !_Working;
                    this.OnPropertyChanged(nameof(Working));
                }
            }
        }
        private bool _ControlsEnabled = true;
        public bool ControlsEnabled
        {
            get { return this._ControlsEnabled; }
            set
            {
                if (this._ControlsEnabled != value)
                {
                    this._ControlsEnabled = value;
                    this.OnPropertyChanged(nameof(ControlsEnabled));
                }
            }
        }

        readonly bool DebugMode;
        public readonly bool DebugAndFrillsMode;
        readonly EventHandler<PropertyStateChangeEventArgs<bool>> SelectionChanged;
        /// <summary>
        /// Registers this instance as Alerter.StaticAlerter; debug mode also turns on
        /// DebugAndFrillsMode, which adds timing and banner lines in Transform, and subscribes
        /// DebugTextAppend to Debug alerts.
        /// </summary>
        public MainWindowVM(bool debugMode)
        {
            Alerter.StaticAlerter = this;
            this.DebugMode = debugMode;
            if (DebugMode)
            {
                DebugAndFrillsMode = true;
                this.Subscribe(Alerter.AlertType.Debug, DebugTextAppend);
                Debug("Loading");
            }
            // Must be assigned before LoadTransformers, which subscribes it to every item;
            // subscribing a still-null delegate adds nothing, and selection changes would then not
            // refresh the preview.
            this.SelectionChanged = (o, e) => { DoPreview(); };
            LoadTransformers();
            // The monitor's callback only refreshes the preview; the clipboard itself is read
            // again when Preview is evaluated.
            this.ClipMon = new ClipboardMonitor
            (
                (o, e) =>
                {
                    DoPreview();
                }
            );
            Debug("Loaded");
        }

        readonly SysTrayBalloonTip BallonTip = SysTrayBalloonTip.Instance;
        readonly List<Timer> CreatedTimers = new List<Timer>();
        ClipboardMonitor ClipMon;
        /// <summary>
        /// Starts at the enum's default, Text, until a transform sets it to the last transformer's
        /// format; the ClipboardText setter writes with it.
        /// </summary>
        TextDataFormat ClipboardFormat;

        /// <summary>
        /// Filled by Transform with the names of the transformers in the order they ran; Apply
        /// passes it to the balloon tip.
        /// </summary>
        public List<string> LastTransformedNames = new List<string>();

        private void LoadTransformers()
        {
            // The transformer list is built first and favorites are prepended as extra entries, so
            // a favorite can appear both at the top and in its own group.
            var allTransformers = TextTransformerBase.GetAllTransformers(true, this).ToList();
            AppendFavoritesToTop(ref allTransformers);
            var temp = new ObservableCollection<ListBoxTransformerItem>(allTransformers.Select(t => new ListBoxTransformerItem(t)));
            // The Transformers property raises no change notification, so after the first load the
            // existing collection is cleared and refilled, which a bound list sees through the
            // collection's own events.
            if ((Transformers == null) || (Transformers.Count == 0))
            {
                Transformers = temp;
            }
            else
            {
                Transformers.Clear();
                foreach (var item in temp)
                    Transformers.Add(item);
            }
            // Header rows get help text, the favorites header showing the favorites file path and
            // every other header "<Name> Section"; every row, header or not, gets the selection
            // handler.
            foreach (var item in Transformers)
            {
                if (item.IsHeaderVisible)
                {
                    if (item.IsFavorite)
                    {
                        item.Transformer.HelpText = this.fav == null ? "" : this.fav.FilePath;
                    }
                    else
                    {
                        item.Transformer.HelpText = item.Transformer.Name + " Section";
                    }
                }
                item.OnSelectChange += SelectionChanged;
            }
        }
        /// <summary>
        /// Each path goes to TextTransformerBase.AddTransmogrifier; only the files it accepts are
        /// remembered, by file name without extension, and the list is reloaded only if at least
        /// one was accepted.
        /// </summary>
        public void HandleDroppedTransformer(string[] fullFilePaths)
        {
            if ((fullFilePaths == null) || (fullFilePaths.Length == 0))
            {
                return;
            }
            List<string> loadedTransformerNames = new List<string>();
            foreach (var fullFilePath in fullFilePaths)
            {
                Debug("Adding Transformer: {0}", fullFilePath);
                if (TextTransformerBase.AddTransmogrifier(fullFilePath, this))
                {
                    loadedTransformerNames.Add(Path.GetFileNameWithoutExtension(fullFilePath));
                }
            }
            if (loadedTransformerNames.Count > 0)
            {
                // Reload the transformers.
                LoadTransformers();
                // Selection has to happen after the reload, because LoadTransformers replaces
                // every item. Names compare lower-cased and trimmed without extension, so a
                // dropped "MyRule.xml" selects a visible transformer whose source file is
                // "MYRULE.json".
                string[] transformerNamesToSelect = loadedTransformerNames.Select((p) => p.ToLower().Trim()).ToArray();
                foreach (var transformer in Transformers)
                {
                    if
                    (
                        transformer.IsTransformerVisible
                        && (transformer.Transformer.SourceFile != null)
                        && transformerNamesToSelect.Contains(Path.GetFileNameWithoutExtension(transformer.Transformer.SourceFile).ToLower().Trim())
                    )
                    {
                        transformer.IsSelected = true;
                    }
                }
                Info("Loaded Dropped Transformers:\n - {0}", string.Join("\n - ", loadedTransformerNames));
            }
        }

        /// <summary>
        /// Only a transformer whose SourceFile is set and exists on disk can be exported; any other
        /// gets a warning box and nothing is written.
        /// </summary>
        public void HandleTransformerExport(Window parent, TextTransformerBase transformer)
        {
            if (transformer == null)
            {
                return;
            }
            string fullFilePath = transformer.SourceFile;
            if ((string.IsNullOrEmpty(fullFilePath)) || (!File.Exists(fullFilePath)))
            {
                string message
                    = @"
This transfomer is either missing, or coded into Transform Clipboard and cannot be exported.
If you would like to share it, encourge the target recipient to get the latest version of Transform Clipboard.
View help for more details.".Replace("\n", " ").Replace("\r", " ").Trim();
                MessageBox.Show(parent, message, "Unable to Export", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The dialog starts on the desktop with the source's file name and extension; because
            // it already asks before overwriting, File.Copy is told to overwrite.
            var saveDialog = new System.Windows.Forms.SaveFileDialog();
            saveDialog.Filter = "XML Files (*.xml)|*.xml|JSON Files (*.json)|*.json|Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
            saveDialog.FileName = Path.GetFileName(fullFilePath);
            saveDialog.Title = "Export Transformer To File";
            saveDialog.DefaultExt = Path.GetExtension(fullFilePath);
            saveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            saveDialog.OverwritePrompt = true;
            if (System.Windows.Forms.DialogResult.OK == saveDialog.ShowDialog())
            {
                try
                {
                    Debug("Copying Tranformer:\n\tFrom: \"{0}\"\n\tTo: \"{1}\".", fullFilePath, saveDialog.FileName);
                    File.Copy(fullFilePath, saveDialog.FileName, true);
                }
                catch (Exception ex)
                {
                    // The error is both reported through Exception and shown to the user, and the
                    // source file is left alone.
                    this.Exception(ex);
                    MessageBox.Show(parent, ex.Message, "Error Exporting File", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }


        /// <summary>
        /// Batch flow: at least one path and one selected transformer are required, the user picks
        /// New File or Overwrite (Overwrite needs a second confirmation), then each file is read,
        /// run through the selected transformers and written back or beside the original.
        /// </summary>
        public void HandleDroppedTextFiles(Window parent, string[] fullFilePaths)
        {
            // Stays true unless Overwrite is confirmed twice, so writing a new file is the default
            // outcome.
            bool bWriteNewFile = true;
            if (fullFilePaths.Length == 0)
            {
                Warn("Unknown drop type, or no valid files in the drop.");
                return;
            }
            if (SelectedCount <= 0)
            {
                Warn("No transformers selected.  Selected 1 or more before attempting batch transformation");
                return;
            }
            try
            {
                string message = string.Format
                (
@"
Do you want to perform a <b>batch transformation</b> using the <b>currently selected transformers</b> against all <span style=""color: red;"">{0}</span> dropped file(s)?
<ul>
<li><b>New File</b>: Transform files making a <span style=""color: green; font-weight: bold;"">NEW FILE</span> for each transformed file.
<br/><i>NOTE:</i> If you have previously transformed a file of the same name with this option, it will overwrite that transformed file, but not your source file.</li>
<li><b>Overwrite</b>: Transform files <span style=""color: red; font-weight: bold;"">OVERWRITING each file</span> with the transformed result.  It is <span style=""color: red; font-weight: bold; text-decoration: underline;"">STRONGLY</span> advised you make a backup of your files before proceeding!</li>
<li><b>Cancel</b>: Take no action.</li>
</ul>",
                    fullFilePaths.Length
                );
                var newButton = new ConfirmationModalAction("New File", true, null, null, "Create a new file for each transformed file.");
                var updateButton = new ConfirmationModalAction("Overwrite", true, System.Windows.Media.Colors.DarkRed, System.Windows.Media.Colors.LightPink, "Overwrite your source file(s)");
                var newOrUpdateResult = ConfirmationModal.ShowHTMLModal(parent, "Confirm Batch Transform?", message, newButton, updateButton, ConfirmationModalAction.Cancel);
                // Cancel, or closing the dialog, takes no action. Overwrite needs a second
                // confirmation; New File goes on without it, leaving the flag true.
                if (!newOrUpdateResult.IsForward)
                {
                    return;
                }
                if (newOrUpdateResult == updateButton)
                {
                    message
                    = @"
<h2 style=""color: red;"">WARNING</h2>
This operation will overwrite your files with the transformed results.  If the transformation fails, or does not yield the expected results, there is no undo.
<p/>
If you have no backup of your file(s), click ""<span style=""color: red;"">Cancel</span>"" to abort, and back up your files.
<br/>
If you choose to have no backup, click ""Overwrite"" to you continue at your own risk!
";
                    var confirmOverwriteResult = ConfirmationModal.ShowHTMLModal(parent, "Confirm File Overwrite?", message, updateButton, ConfirmationModalAction.Cancel);
                    if (!confirmOverwriteResult.IsForward)
                    {
                        return;
                    }
                    bWriteNewFile = false;
                }
            }
            catch (Exception ex)
            {
                // If showing a dialog throws, the exception is ignored and the loop below still
                // runs, with bWriteNewFile as it stood at that moment.
                IgnoreException(ex);
            }
            foreach (var fullFilePath in fullFilePaths)
            {
                try
                {
                    Debug("Processing Input File: \"{0}\".", fullFilePath);
                    string text = "";
                    try
                    {
                        // An unreadable file is skipped with the exception ignored; the remaining
                        // files are still processed.
                        text = File.ReadAllText(fullFilePath);
                        Debug("Read {0} bytes.", text.Length);
                    }
                    catch (Exception readEx)
                    {
                        IgnoreException(readEx);
                        continue;
                    }
                    if (text == null)
                    {
                        Debug("Input is null.  Aborting Tranformation.");
                        continue;
                    }
                    // Uses whatever transformers are selected at this moment, in selection order,
                    // the same chain the preview uses.
                    string transformed = TransformText(text);
                    // Unchanged output is not written, so no new file appears and the source is
                    // not touched.
                    if (text != transformed)
                    {
                        string writeFilePath = fullFilePath;
                        if (bWriteNewFile)
                        {
                            // The new file sits beside the source: "report.txt" becomes
                            // "report_tranformed.txt", and an earlier output of that name is
                            // overwritten by File.WriteAllText.
                            writeFilePath = Path.Combine
                            (
                                Path.GetDirectoryName(writeFilePath)
                                , Path.GetFileNameWithoutExtension(writeFilePath) + "_tranformed" + Path.GetExtension(writeFilePath)
                            );
                        }
                        try
                        {
                            File.WriteAllText(writeFilePath, transformed);
                            Debug("Wrote {0} bytes.", transformed.Length);
                        }
                        catch (Exception writeEx)
                        {
                            IgnoreException(writeEx);
                            continue;
                        }
                    }
                    else
                    {
                        Debug("Transformation made no changes to text.  Aborting save.");
                    }
                }
                catch (Exception ex)
                {
                    Exception(ex);
                }
            }
        }

        public List<TextTransformerBase> FavoriateTransformers(int count)
        {
            // Looks favorites up among ActiveTransformers only, so disabled transformers never
            // show up as favorites.
            return FavoriateTransformers(ActiveTransformers, count);
        }
        private List<TextTransformerBase> FavoriateTransformers(List<TextTransformerBase> allTransformers, int count)
        {
            var foundFavoriates = new List<TextTransformerBase>();
            // A count of 0 or less, or an empty favorites store, gives an empty list; keys with no
            // matching transformer are skipped, so the result can be shorter than count.
            if ((count > 0) && (this.fav.Count > 0))
            {
                foreach (var key in this.fav.GetOrderedKeys(count))
                {
                    var found = allTransformers.Where(s => s.Hash == key).FirstOrDefault();
                    if (found != null)
                    {
                        // Each match is passed through TextTransformerBase.Clone before being
                        // added, and it is that returned object which AppendFavoritesToTop
                        // regroups and reranks.
                        foundFavoriates.Add(TextTransformerBase.Clone(found));
                    }
                }
            }
            return foundFavoriates;
        }

        private void AppendFavoritesToTop(ref List<TextTransformerBase> allTransformers)
        {
            // FAVORITES_LIMIT defaults to 0, which yields no favorite rows, only the separator
            // below.
            var foundFavoriates = FavoriateTransformers(allTransformers, Tools.GetAppSettingInt("FAVORITES_LIMIT", 0));
            int iFavorateCount = foundFavoriates.Count;
            if (iFavorateCount > 0)
            {
                // Reverse
                foundFavoriates.Reverse();
                // Append these to the very top of the list in favoritism order.
                foreach (var favoriate in foundFavoriates)
                {
                    favoriate.Group = GroupSortOrder.FAVORITES_GROUP;
                    favoriate.Rank = iFavorateCount--;
                    allTransformers.Insert(0, favoriate);
                }
            }
            // Append a seperator
            allTransformers.Insert(0, new ListSeperatorTransformer(GroupSortOrder.FAVORITES_GROUP));
        }
        public bool Apply(Action postApplyAction)
        {
            try
            {
                // A null action becomes a no-op so the timer callback can call it without a check.
                if (postApplyAction == null)
                {
                    postApplyAction = () => { };
                }
                // Order: transform the clipboard text, write it back, count the selected
                // transformers as favorites, then show the tip; an exception in any step is logged
                // and false is returned.
                ClipboardText = Transform();
                UpdateFavorites();
                DisplayTransformComplete
                (
                    LastTransformedNames,
                    (o2, e2) =>
                    {
                        postApplyAction();
                    });
                return true;
            }
            catch (Exception ex)
            {
                Tools.WriteErrorEventLogEntry(ex);
            }
            return false;
        }
        public bool ApplyByHash(Action postApplyAction, params string[] tranformer_codes)
        {
            try
            {
                if (postApplyAction == null)
                {
                    postApplyAction = () => { };
                }
                // Runs the transformers picked by hash, but UpdateFavorites below counts the
                // currently selected items, not these.
                ClipboardText = TransformByHash(tranformer_codes);
                UpdateFavorites();
                DisplayTransformComplete
                (
                    LastTransformedNames,
                    (o2, e2) =>
                    {
                        postApplyAction();
                    });
                return true;
            }
            catch (Exception ex)
            {
                Tools.WriteErrorEventLogEntry(ex);
            }
            return false;
        }

        public string Transform()
        {
            // Uses the items marked selected, whether or not they are currently visible under the
            // filter.
            return Transform(Transformers.Where(t => t.IsSelected).ToArray());
        }

        public string TransformText(string text)
        {
            return Transform(text, Transformers.Where(t => t.IsSelected).ToArray());
        }

        public string TransformByHash(params string[] tranformer_codes)
        {
            // Matches every item whose Hash is in the list, in any group; order then comes from
            // SelectOrder and Hash in Transform.
            return Transform(Transformers.Where(t => tranformer_codes.Contains(t.Transformer.Hash)).ToArray());
        }

        public string Transform(params ListBoxTransformerItem[] selected_transformers)
        {
            return Transform(ClipboardText, selected_transformers);
        }

        /// <summary>
        /// Working is set before taking the lock and cleared in the finally block, so it goes back
        /// to false on early returns and when a transformer throws.
        /// </summary>
        public string Transform(string txt, params ListBoxTransformerItem[] selected_transformers)
        {
            try
            {
                Working = true;
                lock (LOCK_OBJECT)
                {
                    // The name list and loop counter are reset under the lock at the start of
                    // every run, including runs that return early, so after an early return
                    // LastTransformedNames is empty.
                    LastTransformedNames.Clear();
                    Transmogrifier.ResetInfiniteLoopCounter();
                    // Null or empty input returns an empty string without running any transformer
                    // or changing ClipboardFormat.
                    if (string.IsNullOrEmpty(txt))
                    {
                        return string.Empty;
                    }
                    // With no transformers the input comes back unchanged.
                    if ((selected_transformers == null) || (selected_transformers.Length == 0))
                    {
                        return txt;
                    }
                    if (DebugAndFrillsMode)
                    {
                        Debug("-- Begin Transformation ---------------------------------------------------");
                    }
                    // Transformers run in the order they were selected; Hash breaks ties so equal
                    // SelectOrder values still give a fixed order.
                    foreach (var transformer in selected_transformers.OrderBy((t) => t.SelectOrder).ThenBy((t) => t.Transformer.Hash))
                    {
                        Debug("Transforming: {0}", transformer.Transformer.Name);
                        Stopwatch stopWatch = null;
                        if (DebugAndFrillsMode)
                        {
                            stopWatch = new Stopwatch();
                            stopWatch.Start();
                        }
                        // Each transformer rewrites txt in place, so the next one receives the
                        // previous one's output.
                        transformer.Transformer.Transform(ref txt);
                        if (DebugAndFrillsMode)
                        {
                            stopWatch.Stop();
                            Debug("Completed in: {0}ms", stopWatch.ElapsedMilliseconds);
                        }
                        // Overwritten by every transformer, so the format of the last one in the
                        // chain is what the clipboard write uses.
                        ClipboardFormat = transformer.Transformer.ClipboardFormat;
                        LastTransformedNames.Add(transformer.Transformer.Name);
                    }
                    if (DebugAndFrillsMode)
                    {
                        Debug("-- End Transformation ---------------------------------------------------");
                    }
                }
                return txt;
            }
            finally
            {
                Working = false;
            }
        }
        /// <summary>
        /// Each selected item's Hash is incremented once per call and the store is saved once after
        /// all increments.
        /// </summary>
        public void UpdateFavorites()
        {
            foreach (var tranformer in Transformers.Where(t => t.IsSelected))
            {
                this.fav.Increment(tranformer.Transformer.Hash);
            }
            this.fav.Save();
        }
        /// <summary>
        /// Autos the select.
        /// </summary>
        /// <param name="transformer_names">The transformer names.</param>
        /// <returns><c>true</c> if any of the specified names were selected, <c>false</c> otherwise.</returns>
        public bool AutoSelect(IEnumerable<string> transformer_names)
        {
            // Only ever adds to the selection; items already selected stay selected, and the
            // result is true if any name matched.
            bool b = false;
            if ((transformer_names == null) || (!transformer_names.Any()))
            {
                return false;
            }
            // Names are hashed so they match transformers the same way favourites and shortcuts
            // do, through Hash. They are selected in the order given, so SelectOrder, which
            // Transform sorts by, follows the names. Only the first row of a hash is selected, so
            // a transformer also listed as a favourite runs once.
            string[] hashes = (from s in transformer_names select TextTransformerBase.GetHash(s)).ToArray();
            foreach (var hash in hashes)
            {
                var lb = this.Transformers.FirstOrDefault(t => t.Transformer != null && t.Transformer.Hash == hash);
                if (lb != null)
                {
                    lb.IsSelected = true;
                    b = true;
                    Debug("Auto Selected: {0}", lb.Transformer.Name);
                }
            }
            return b;
        }
        /// <summary>
        /// Number of items in the transformer list that are visible after any filtering.
        /// </summary>
        public int VisibleCount
        {
            get
            {
                // Counts rows, headers included, that the current filter leaves visible; 0 before
                // the list is loaded.
                return (Transformers == null) ? 0 : Transformers.Count<ListBoxTransformerItem>(lbi => lbi.IsTransformerVisible);
            }
        }
        /// <summary>
        /// Determines if the current filter is visible.
        /// </summary>
        public bool CurrentFilterVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(_CurrentFilter);
            }
        }
        /// <summary>
        /// Gets or sets the current filter.
        /// </summary>
        /// <value>The current filter.</value>
        private string _CurrentFilter;
        public string CurrentFilter
        {
            get { return this._CurrentFilter; }
            set
            {
                if (this._CurrentFilter != value)
                {
                    this._CurrentFilter = value;
                    // CurrentFilterVisible and VisibleCount derive from the filter, so their
                    // changes are raised with it.
                    OnPropertyChanged(nameof(CurrentFilter), nameof(CurrentFilterVisible), nameof(VisibleCount));
                }
            }
        }

        public void FilterListItems(string key)
        {
            Debug("Filter Key Pressed: {0}", key);
            // Backspace clears the whole filter rather than one character; any other key is
            // appended. Example: "ab" plus "c" gives "abc", a backspace then gives "", and a null
            // filter plus "a" gives "a".
            string newFilter = key == "\b" ? "" : (CurrentFilter) + key;
            // Every item's visibility is updated before CurrentFilter is assigned, so the
            // VisibleCount change raised by the setter reads the new visibility.
            foreach (var lb in this.Transformers)
            {
                lb.SetVisibiltiyByFilter(newFilter);
            }
            CurrentFilter = newFilter;
        }

        public string CreateShortcut()
        {
            // The shortcut stores the selected transformers' hashes in selection order, the same
            // order Transform would run them.
            var filePath = ShortcutHelper.CreateDesktopShortcutToMe
            (
                this.Transformers.Where(tt => tt.IsSelected)
                .OrderBy(tt => tt.SelectOrder)
                .Select(tt => tt.Transformer.Hash)
                .ToArray()
            );
            // Only logs when the file exists; the returned path is passed on as given, which may
            // be empty or null.
            if ((!string.IsNullOrEmpty(filePath)) && File.Exists(filePath))
            {
                Debug("Created Desktop Shortcut:\n\"{0}\"", Path.GetFileNameWithoutExtension(filePath));
            }
            return filePath;
        }
        public void DoPreview()
        {
            // Only raises the change; the view's next read of Preview does the actual transform.
            OnPropertyChanged(nameof(Preview));
        }
        public void Reset()
        {
            try
            {
                // Working disables the controls while the selection, filter, debug log and
                // last-run names are cleared.
                Working = true;
                this.DebugTextAppend(null);
                foreach (var lb in Transformers.Where(tt => tt.IsSelected))
                {
                    lb.IsSelected = false;
                }
                // Passing a backspace clears the filter and makes every item apply the empty
                // filter.
                this.FilterListItems("\b");
                this.LastTransformedNames.Clear();
                Debug("Reset");
                DoPreview();
            }
            finally
            {
                Working = false;
            }
        }
        public void ResetFavorites()
        {
            if (this.fav == null)
            {
                return;
            }
            // The stored counts are reset before the rows are removed, so the favorites section
            // stays empty on the next load.
            this.fav.Reset();
            try
            {
                // The matches are copied to an array first, because removing from the collection
                // while the query still enumerates it would throw.
                foreach (var to_remove in Transformers.Where(t => t.IsFavorite).ToArray())
                {
                    to_remove.IsVisible = false;
                    this.Transformers.Remove(to_remove);
                }
            }
            catch (Exception ex)
            {
                Tools.WriteErrorEventLogEntry(ex);
            }
        }
        public void DumpDebugLog()
        {
            try
            {
                // The debug log is written to a temp file that Dispose removes through
                // TempFileManager.Reset.
                string fileName = TempFileManager.Instance.NewTempFile("TCDump", "txt", DebugText);
                string editor = Tools.GetAppSetting("DEFAULT_TEXT_EDITOR", "");
                // With no editor configured, the file opens in the program associated with its
                // extension; otherwise the editor is started with the file path as its argument.
                if (string.IsNullOrWhiteSpace(editor))
                {
                    System.Diagnostics.Process.Start(fileName);
                }
                else
                {
                    System.Diagnostics.Process.Start(editor, fileName);
                }
            }
            catch (Exception ex)
            {
                Tools.WriteErrorEventLogEntry(ex);
            }
        }
        public bool DisplayTransformComplete(IEnumerable<string> NamedTransformers, ElapsedEventHandler onDoneHandler)
        {
            try
            {
                // The tip reads "Clipboard Transformed." followed by one transformer name per
                // line.
                this.BallonTip.ShowBalloonTip(BalloonTipShowMs, "Transform Clipboard"
                    , string.Format
                    (
                        "Clipboard Transformed.{0}{1}"
                        , Environment.NewLine
                        , string.Join(Environment.NewLine, NamedTransformers)
                    )
                );
                if (onDoneHandler != null)
                {
                    // The one-shot timer runs for the same time the tip is shown, so the follow-up
                    // action fires as the tip closes; setting Enabled already starts it.
                    Timer t = new Timer(BalloonTipShowMs) { AutoReset = false, Enabled = true };
                    t.Elapsed += onDoneHandler;
                    // Timers are kept so Dispose can stop them; the list grows by one for each
                    // completed apply and is never trimmed here.
                    this.CreatedTimers.Add(t);
                    t.Start();
                }
                return true;
            }
            catch (Exception ex)
            {
                Tools.WriteErrorEventLogEntry(ex);
            }
            return false;
        }

        public void Quit()
        {
            Dispose();
            // Shutdown is queued on the dispatcher, so it runs after the current UI work instead
            // of inside the caller.
            Application.Current.Dispatcher.BeginInvoke((Action)(() => { Application.Current.Shutdown(); }));
        }

        public void Dispose()
        {
            if (ClipMon != null)
            {
                // Set to null after disposal so a second Dispose call skips the monitor.
                ClipMon.Dispose();
                ClipMon = null;
            }
            // Each release step has its own try block, so one failure does not stop the steps
            // after it.
            try
            {
                this.BallonTip.Dispose();
            }
            catch (Exception ex)
            {
                this.IgnoreException(ex);
            }
            try
            {
                TempFileManager.Instance.Reset();
            }
            catch (Exception ex)
            {
                this.IgnoreException(ex);
            }
            try
            {
                if (this.CreatedTimers != null)
                {
                    // Every timer is stopped, closed and disposed in separate guarded steps; the
                    // list itself is left in place.
                    foreach (var timer in this.CreatedTimers)
                    {
                        if (timer != null)
                        {
                            try
                            {
                                timer.Stop();
                            }
                            catch (Exception ex)
                            {
                                this.IgnoreException(ex);
                            }
                            try
                            {
                                timer.Close();
                            }
                            catch (Exception ex)
                            {
                                this.IgnoreException(ex);
                            }
                            try
                            {
                                timer.Dispose();
                            }
                            catch (Exception ex)
                            {
                                this.IgnoreException(ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.IgnoreException(ex);
            }
        }
    }
}
