/*
 * Copies a directory tree file by file and deletes files or directories, reporting failures
 * through return values and the error log instead of throwing. XCopy walks the tree with an
 * explicit stack of source and target pairs and creates each target directory before copying into
 * it. The TryDelete overloads report whether the entry was deleted or, for a FileSystemInfo, was
 * already absent.
 */
using Toolkit;
using TransformClipboard;
using System;
using System.Collections.Generic;
using System.IO;

namespace Toolkit {
    public static class FileUtils {
        /// <summary>
        /// Returns the number of copied files only when every copy succeeds. For example, 10 files
        /// with one failed copy give 0, as does an empty tree, so 0 alone does not tell the two
        /// apart. Exceptions from listing a directory are not caught here.
        /// </summary>
        public static int XCopy(string source_dir, string target_dir, Action<string> logger) {
            // Relative paths are resolved against the current directory once, before the walk
            // starts.
            source_dir = new DirectoryInfo(source_dir).FullName;
            target_dir = new DirectoryInfo(target_dir).FullName;

            if (logger == null)
                logger = (s) => { };

            Stack<Tuple<string, string>> stack = new Stack<Tuple<string, string>>();
            int count = 0;
            bool error = false;

            // Subdirectories are pushed only after their parent's files are copied, so the walk is
            // depth-first.
            stack.Push(new Tuple<string, string>(source_dir, target_dir));

            while (stack.Count > 0) {
                Tuple<string, string> t = stack.Pop();
                if (!Directory.Exists(t.Item2))
                    Directory.CreateDirectory(t.Item2);
                foreach (string path in Directory.GetFiles(t.Item1, "*", SearchOption.TopDirectoryOnly)) {
                    string file_name = Path.Combine(t.Item2, Path.GetFileName(path));
                    try {
                        // A failed delete is ignored; File.Copy below overwrites the file anyway
                        // and reports its own error.
                        if (File.Exists(file_name))
                            File.Delete(file_name);
                    } catch (Exception) { }
                    try {
                        var dir = Path.GetDirectoryName(file_name);
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);
                    } catch (Exception) { }
                    try {
                        File.Copy(path, file_name, true);
                        ++count;
                        try {
                            // An exception from the logger does not count as a copy failure.
                            logger($"Copied: \"{path}\" to \"{file_name}\".");
                        } catch (Exception) { }
                    } catch (Exception ex) {
                        error = true;
                        Tools.WriteErrorEventLogEntry(ex);
                    }
                }
                foreach (string directory in Directory.GetDirectories(t.Item1))
                    stack.Push(new Tuple<string, string>(directory, Path.Combine(t.Item2, Path.GetFileName(directory))));
            }   //  while

            return error ? 0 : count;
        }   //  func
        /// <summary>
        /// Returns false when nothing exists at path, and a directory is tried before a file. A
        /// non-empty directory is not removed, because DirectoryInfo.Delete() without arguments is
        /// not recursive; the exception it throws makes this return false.
        /// </summary>
        public static bool TryDelete(string path) {
            if (Directory.Exists(path))
                return TryDelete(new DirectoryInfo(path));
            return File.Exists(path) && TryDelete(new FileInfo(path));
        }   //  func
        public static bool TryDelete(FileSystemInfo fsi) {
            try {
                if (fsi == null)
                    return false;
                if (fsi.Exists)
                    fsi.Delete();
                // An entry that is already absent counts as deleted.
                return true;
            } catch (Exception ex) {
                Tools.WriteErrorEventLogEntry(ex);
            }   //  catch
            return false;
        }   //  func
    }   //  class
}
