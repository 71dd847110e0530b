/*
 * Installs and uninstalls the application by copying the running assembly's folder under Program
 * Files and registering the copied assembly with REGASM. Install and Uninstall ask for
 * confirmation, then relaunch this executable elevated with /INSTALL or /UNINSTALL, and that run
 * calls PerformInstall or PerformUninstall. Both perform methods kill Explorer before touching
 * files, remember which folders Explorer had open, and restart Explorer and reopen those folders
 * afterwards. During uninstall, files with .json or .xml extensions are left in place, so the
 * target folder can survive and the result is then reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Runtime.InteropServices;
using System.Web;
using System.IO;
using Toolkit;
using System.Threading;

namespace TransformClipboard
{
    class InstallerVM
    {
        public const string INSTALL_SWITCH = "/INSTALL";
        public const string UNINSTALL_SWITCH = "/UNINSTALL";
        /// <summary>
        /// File name only; used to find the source assembly beside the running one, to name the
        /// target folder and to build the path registered there.
        /// </summary>
        private static readonly string ASSEMBLY_NAME = Path.GetFileName(Tools.PreferredAssembly.Location);
        /// <summary>
        /// Extensions AggressiveDelete keeps during uninstall; it compares them without dot or
        /// case.
        /// </summary>
        private static readonly string[] DELETE_IGNORE_EXTENSIONS = new string[] { ".json", ".xml" };

        private Window ownerWindow;
        /// <summary>
        /// Filled at construction and extended by each StopExplorer call; StartExplorer removes
        /// duplicates with Distinct before reopening.
        /// </summary>
        private List<string> OpenFolders = new List<string>();

        public InstallerVM(Window ownerWindow)
        {
            this.ownerWindow = ownerWindow;

            try
            {
                // The source is looked for only beside the running assembly. When it is absent,
                // SourceAssemblyFilePath stays null, File.Exists returns false for it, and
                // PerformInstall aborts.
                var source = Path.Combine(ExecutingFolder, ASSEMBLY_NAME);
                if (File.Exists(source)) {
                    SourceAssemblyFilePath = source;
                    Log("Found assembly in setup folder.");
                }
                else {
                    Log($"Unable to find assembly file \"{ASSEMBLY_NAME}\".  Browse for file.");
                }
            }
            catch(Exception ex)
            {
                Log(ex.ToString());
            }
            // The install location is Program Files\SellaVia\<assembly name without extension>.
            TargetFolder = Path.Combine(ProgramFilesFolder, "SellaVia", Path.GetFileNameWithoutExtension(ASSEMBLY_NAME));
            OpenFolders = ExplorerOpenFilePaths;
        }

        private string ExecutingFolder => new FileInfo(Tools.PreferredAssembly.Location).DirectoryName;
        private string ProgramFilesFolder => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        private string RegAsmFullPath
        {
            get
            {
                try
                {
                    // The REGASM_PATH setting may contain %windir%. The whole value is lower-cased
                    // first so that the token matches in any case. A missing setting, an exception
                    // or a non-existent file all end in an empty string, which RegAsm rejects with
                    // its File.Exists check.
                    var regAsmPath = new FileInfo((System.Configuration.ConfigurationManager.AppSettings["REGASM_PATH"] ?? "").ToLower().Replace("%windir%", Environment.GetFolderPath(Environment.SpecialFolder.Windows)));
                    if (regAsmPath.Exists)
                    {
                        return regAsmPath.FullName;
                    }
                }
                catch(Exception ex)
                {
                    Log(ex.Message);
                }
                Log("Error finding REGASM.EXE.  Ensure the file exists and the path in the application config file is correct.");
                return "";
            }
        }
        private bool TargetFolderExists => Directory.Exists(TargetFolder);
        private bool AssemblyExists => File.Exists(SourceAssemblyFilePath);
        private FileInfo SourceAssembly => new FileInfo(SourceAssemblyFilePath);
        private string SourceAssemblyFilePath { get; set; }
        private string TargetFolder { get; set; }

        private void Log(string txt, params object[] args) => Alerter.DebugStatic(txt, args);

        private MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton buttons)
        {
            if (this.ownerWindow == null)
            {
                return MessageBox.Show(message, caption, buttons, MessageBoxImage.Asterisk);
            }
            else
            {
                return MessageBox.Show(this.ownerWindow, message, caption, buttons, MessageBoxImage.Asterisk);
            }
        }

        private void AggressiveDelete(string folder, params string[] ignoreExtensions)
        {
            // Three tries in total, shared by every recursive pass below.
            var attempts = 3;
            this.AggressiveDelete(folder, ignoreExtensions, ref attempts);
        }
        private void AggressiveDelete(string folder, string[] ignoreExtensions, ref int attempts)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            
            // The attempt counter is passed by ref and shared with the recursive call below. All
            // nested passes together make at most three tries, and each failed try is followed by
            // a three-second wait. The passes end once the folder itself is gone.
            while (attempts-- > 0 && Directory.Exists(folder))
            {
                try
                {
                    Log("Deleting folder: {0}", folder);
                    // These are the extensions to keep. A file is deleted only
                    // when its extension is not in this list, compared without dot, spaces or
                    // case, so ".JSON" and "json" both protect a file.
                    var keepExtensions = ignoreExtensions.Select(s => s.Trim(new char[] { '.' }).Trim().ToLower()).ToArray();
                    foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        var ext = Path.GetExtension(file).ToLower().Trim(new char[] { '.' }).Trim();
                        if (!keepExtensions.Contains(ext))
                        {
                            FileUtils.TryDelete(file);
                        }
                    }

                    // Only subfolders with no entries at the moment of the check are removed, so
                    // folders still holding kept files remain.
                    foreach (var subFolder in Directory.GetDirectories(folder, "*", SearchOption.AllDirectories))
                    {
                        if (Directory.GetFileSystemEntries(subFolder).Count() == 0)
                        {
                            Directory.Delete(subFolder, true);
                        }
                    }
                    // The folder itself goes too once nothing is left in it.
                    if (Directory.GetFileSystemEntries(folder).Length == 0)
                    {
                        Directory.Delete(folder);
                    }
                    Log("Deleted successfully.");
                    // After a pass without exception, the method calls itself with the same
                    // counter. The inner call returns at once if the folder is gone and otherwise
                    // spends another try. With a kept .json file, for example, tries one to three
                    // each run one pass, and then the counter drops below zero and every level
                    // returns.
                    this.AggressiveDelete(folder, ignoreExtensions, ref attempts);
                }
                catch (Exception ex)
                {
                    Log(ex.Message);
                    // Any exception in a pass costs a try and a three-second pause before the loop
                    // checks again.
                    Wait("Waiting to see if we can delete...");
                }
            }
        }

        private void Wait(string message)
        {
            Log(message);
            Thread.Sleep(3000);
        }

        /// <summary>
        /// Starts Explorer when no explorer process is running, then reopens, minimized, each
        /// remembered folder that still exists and is not already open, compared as exact strings.
        /// </summary>
        private void StartExplorer()
        {
            var curs = Process.GetProcessesByName("explorer");
            if (curs == null || curs.Length == 0)
            {
                Log("Launching Explorer");
                Process.Start(new ProcessStartInfo("explorer.exe"));
            }
            var curOpen = ExplorerOpenFilePaths;

            foreach (var f in OpenFolders.Distinct())
            {
                if (Directory.Exists(f))
                {
                    if (!curOpen.Contains(f))
                    {
                        Process.Start(new ProcessStartInfo(f) { WindowStyle = ProcessWindowStyle.Minimized });
                        Log("Re-Opened: \"{0}\"", f);
                    }
                }
            }
        }

        private void StopExplorer()
        {
            // Open folders are recorded before the processes are killed, so StartExplorer can
            // reopen them; a process that refuses to die is only logged.
            OpenFolders.AddRange(ExplorerOpenFilePaths);
            var cur = Process.GetProcessesByName("explorer");
            if (cur != null)
            {
                foreach (var p in cur)
                {
                    try
                    {
                        var id = p.Id;
                        p.Kill();
                        Log("Killed Explorer Process: {0}.", id); 
                    }
                    catch (Exception ex)
                    {
                        Log(ex.Message);
                    }
                }
            }
        }

        private bool RegAsm(string filePath, bool install)
        {
            // The format arguments produce "Registering" or "Unregistering".
            Log("{0}egistering Assembly: {1}", install ? "R" : "Unr", filePath);
            var exe = RegAsmFullPath;
            var args = "";
            if (!File.Exists(exe))
            {
                Log("Unable to find REGASM.EXE tool.  Process can not continue.");
                return false;
            }
            if (!File.Exists(filePath))
            {
                Log("Unable to find assembly file.  Process can not continue.");
                return false;
            }
            // For C:\App\X.dll and install this yields  "C:\App\X.dll" /codebase ; unregistering
            // uses /u instead.
            args = $" \"{filePath}\" {(install ? "/codebase" : "/u")} ";
            var psi = new ProcessStartInfo(RegAsmFullPath, args);
            psi.Verb = "runas";
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;           
            psi.RedirectStandardError = true;
            Log("");

            var p = Process.Start(psi);

            string outputLine = "";
            // Standard output is read to its end before WaitForExit, so the child cannot block on
            // a full output pipe while this waits.
            while ((outputLine = p.StandardOutput.ReadLine()) != null)
            {
                Log(outputLine);
            }

            p.WaitForExit();
            var result = p.ExitCode;

            // Standard error is logged only for a non-zero exit code, and only exit code 0 counts
            // as success.
            if (result != 0)
            {
                Log("Unexpected results from REGASM.EXE.");
                outputLine = "";
                while ((outputLine = p.StandardError.ReadLine()) != null)
                {
                    Log(outputLine);
                }
            }
            else
            {
                Log("Assembly {0}egistered Successfully.", install ? "R" : "Unr");
                Log("");
            }
            p.Close();

            return result == 0;
        }

        public List<string> ExplorerOpenFilePaths
        {
            get
            {
                var paths = new List<string>();
                try
                {
                    // Creates the shell-windows collection by class id and walks its windows; any
                    // failure here or for a single window is swallowed, so the list may be empty.
                    var shellW = (SHDocVw.ShellWindows)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("9BA05972-F6A8-11CF-A442-00A0C90A8F39")));
                    foreach (SHDocVw.IWebBrowser2 w in shellW)
                    {
                        try
                        {
                            if (w.FullName != null && w.FullName.ToLower().Contains("explorer.exe") && w.LocationURL != null)
                            {
                                if (w.LocationURL.ToLower().Contains("file:///") || w.LocationURL.Contains(":\\"))
                                {
                                    var path = w.LocationURL.Contains(":\\") ? w.LocationURL : Uri.UnescapeDataString(w.LocationURL.Remove(0, 8)).Replace("/", "\\");
                                    paths.Add(path);
                                    Log("Found Opened Window: \"{0}\"", path);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }

                return paths;
            }
        }


        public bool PerformInstall()
        {
            var result = true;
            // Patterns for files removed from the target after the copy.
            var deleteExtensions = new string[] { "*.pdb", "*.vshost.*" };
            Log("Installing");

            if (!AssemblyExists)
            {
                Log("Source Assembly not found, setup aborting.");
                return false;
            }

            // Clears any previous install without showing its own message; this stops and restarts
            // Explorer on its own.
            result &= PerformUninstall(false);

            if (!TargetFolderExists)
            {
                try
                {
                    Directory.CreateDirectory(TargetFolder);
                    Log("Created Folder: {0}", TargetFolder);
                }
                catch (Exception ex)
                {
                    result = false;
                    Log("Error creating target folder.");
                    Log(ex.Message);
                    Log("Setup is aborting.");
                    return result;
                }
            }
            else
            {
                Log("Target Folder Exists: {0}", TargetFolder);
            }

            // Explorer is stopped again for the copy and registration, adding to the folders
            // remembered for reopening.
            StopExplorer();

            Log("Copying Files...");
            // Copies the whole folder that holds the source assembly; a return value of 0 is
            // treated as a failed copy.
            var rc = FileUtils.XCopy(new DirectoryInfo(SourceAssembly.DirectoryName).FullName, TargetFolder, (s) => Alerter.DebugStatic(s));
            if (rc == 0)
            {
                result = false;
                Log("Failed to copy files.");
            }

            var deleteFiles = new List<string>();
            foreach (var ext in deleteExtensions)
            {
                deleteFiles.AddRange(Directory.GetFiles(TargetFolder, ext, SearchOption.AllDirectories));
            }
            foreach (var file in deleteFiles)
            {
                FileUtils.TryDelete(file);
            }

            // A failed copy still counts; the uninstall above leaves kept files behind by design.
            result = RegAsm(Path.Combine(TargetFolder, ASSEMBLY_NAME), true) && rc != 0;

            // Explorer is restarted whatever the outcome, before the result message is shown.
            StartExplorer();
            Log("Done installing.");

            if (result)
            {
                ShowMessage("Install appears to have completed successfully.", "Done", MessageBoxButton.OK);
            }
            else
            {
                ShowMessage("Install has completed, but the install state is unknown.  Common causes are that the files are in use, the install folder has restricted permissions or the REGASM path in the config is incorrect.  Check Windows Event Log (Application) for more details.", "Failed", MessageBoxButton.OK);
            }
            return result;
        }

        public void Install()
        {
            var result = ShowMessage("Installing will cause all Windows Explorer (file browsing/copy) sessions to close.  " +
                $"Installing may also over-write any of your custom transformers in \"{TargetFolder}\". \n\n" +
                "Do you really want to continue?", "Notice", MessageBoxButton.OKCancel);
            // Anything but OK, including closing the box, cancels before the elevated process
            // starts.
            if (result != MessageBoxResult.OK)
            {
                // user cancels
                return;
            }
            LaunchAdminProcess(true);
        }

        /// <summary>
        /// Unregisters the installed and source assemblies where present, waits, stops Explorer,
        /// waits again, then deletes the target folder while keeping .json and .xml files. It also
        /// removes the parent folder, but only if the target's removal left it empty. Finally it
        /// restarts Explorer.
        /// </summary>
        public bool PerformUninstall(bool alertOnSuccess)
        {
            var result = true;
            Log("Uninstalling");

            if (TargetFolderExists)
            {
                result &= RegAsm(Path.Combine(TargetFolder, ASSEMBLY_NAME), false);
            }

            if (AssemblyExists)
            {
                result &= RegAsm(SourceAssemblyFilePath, false);
            }

            // Each Wait blocks for three seconds, so the uninstall itself takes at least six
            // seconds before any deletion.
            Wait("Waiting for unregistration.");
            StopExplorer();
            Wait("Waiting for explorer to release registration.");

            if (TargetFolderExists)
            {
                var parentFolder = new DirectoryInfo(TargetFolder).Parent;

                AggressiveDelete(TargetFolder, DELETE_IGNORE_EXTENSIONS);
                if(parentFolder.Exists && parentFolder.GetFileSystemInfos().Length == 0)
                {
                    AggressiveDelete(parentFolder.FullName, DELETE_IGNORE_EXTENSIONS);
                }
            }
            StartExplorer();

            // Any remaining target folder, including one holding only kept files, makes the result
            // false.
            if (Directory.Exists(TargetFolder))
            {
                Log("Failed to remove target folder.");
                result = false;
            }
            Log("Done uninstalling");

            if (alertOnSuccess)
            {
                if (result)
                {
                    ShowMessage("Uninstall appears to have completed successfully.", "Done", MessageBoxButton.OK);
                }
                else
                {
                    ShowMessage(string.Format("Uninstall has completed as best it can.  Some files may remain in \"{0}\".  This is by design to try and protect any custom transformers you may have created.", TargetFolder), "Done", MessageBoxButton.OK);
                }
            }
            return result;
        }


        public void Uninstall(bool alertOnSuccess)
        {
            // Passing false skips the confirmation and goes straight to the elevated relaunch.
            if (alertOnSuccess)
            {
                var result = ShowMessage("Uninstalling will cause all Windows Explorer (file browsing/copy) sessions to close.  " +
                    $"Uninstalling may also remove any of your custom transformers in \"{TargetFolder}\". \n\n" +
                    "Do you really want to continue?", "Notice", MessageBoxButton.OKCancel);
                if (result != MessageBoxResult.OK)
                {
                    // user cancels
                    return;
                }
            }
            LaunchAdminProcess(false);
        }


        public void Exit()
        {
            // Explorer is restarted before shutdown, then the app pauses half a second and exits
            // with code 0.
            this.StartExplorer();
            Thread.Sleep(500);
            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// Relaunches this executable through the runas verb with the install or uninstall switch,
        /// in its own folder, with a hidden window. It returns true only if that process exits
        /// within 60 seconds; the exit code is not read.
        /// </summary>
        private static bool LaunchAdminProcess(bool install)
        {
            const int WAIT_MS = 60000;
            var app = Tools.PreferredAssembly.Location;

            var info = new ProcessStartInfo(app, install ? INSTALL_SWITCH : UNINSTALL_SWITCH);
            info.Verb = "runas";
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.WorkingDirectory = Path.GetDirectoryName(app);
            try
            {
                var process = Process.Start(info);

                return process.WaitForExit(WAIT_MS);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Declining the elevation prompt cancels the start.
                Alerter.DebugStatic(ex.Message);
                return false;
            }
        }
    }
}
