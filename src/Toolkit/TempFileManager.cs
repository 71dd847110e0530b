using System;
using System.Collections.Concurrent;
using System.IO;
using TransformClipboard;

namespace Toolkit
{
	public class TempFileManager : IDisposable
	{
		/// <summary>
		/// Single shared instance; files it creates are deleted only when Reset or Dispose runs.
		/// </summary>
		public static TempFileManager Instance { get; private set; } = new TempFileManager();

		private readonly ConcurrentBag<string> FilesToDeleteOnExit = new ConcurrentBag<string>();

		private TempFileManager()
        {

        }

		public string NewTempFile()
		{
			return NewTempFile("", "");
		}

		/// <summary>
		/// Create a new empty temp file.
		/// </summary>
		/// <param name="prefix">Text to prepend before the temp file name</param>
		/// <param name="extension">
		/// If neither <paramref name="extension"/> or <paramref name="prefix"/> are specified, the name will
		/// be just as Path.GetTempFileName();
		/// </param>
		public string NewTempFile(string prefix, string extension)
		{
			string tempFile = string.Empty;

			try
			{
				tempFile = Path.GetTempFileName();
				// GetTempFileName creates a zero-byte file, so it is listed for deletion even
				// though a renamed path is returned.
				FilesToDeleteOnExit.Add(tempFile);
				if (string.IsNullOrWhiteSpace(extension))
					extension = Path.GetExtension(tempFile);
				// e.g. prefix "sql" and extension ".txt" with a temp name "tmp1A2B.tmp" give
				// "sql_tmp1A2B.txt" in the same folder.
				var fileName = $"{(string.IsNullOrEmpty(prefix) ? "" : prefix + "_")}{Path.GetFileNameWithoutExtension(tempFile)}.{extension.TrimStart('.')}";
				tempFile = Path.Combine(Path.GetDirectoryName(tempFile), fileName);
				// The returned path is left not existing; callers create it themselves.
				TryDelete(tempFile);
				FilesToDeleteOnExit.Add(tempFile);
			}
			catch (Exception ex)
			{
				Tools.WriteErrorEventLogEntry(ex);
			}

			// On failure returns whatever path was reached, empty if GetTempFileName itself
			// failed.
			return tempFile ?? string.Empty;
		}

		/// <summary>
		/// Create a new temp file with contents.
		/// </summary>
		/// <param name="prefix">Text to prepend before the temp file name.</param>
		/// <param name="extension">
		/// If neither <paramref name="extension"/> or <paramref name="prefix"/> are specified, the name will
		/// be just as Path.GetTempFileName()
		/// </param>
		public string NewTempFile(string prefix, string extension, string contents)
		{
			var tempFile = NewTempFile(prefix, extension);

			if (!string.IsNullOrEmpty(tempFile))
			{
				try
				{
					File.WriteAllText(tempFile, contents);
				}
				catch (Exception ex)
				{
					// An empty result signals the write failed; the path is still listed for
					// deletion.
					tempFile = string.Empty;
					Tools.WriteErrorEventLogEntry(ex);
				}
			}

			return tempFile;
		}

		/// <summary>
		/// Ignores every failure, so a locked file stays on disk.
		/// </summary>
		private void TryDelete(string fullFilePath)
		{
			try
			{
				if (File.Exists(fullFilePath))
					File.Delete(fullFilePath);
			}
			catch (Exception)
			{
			}
		}

		public void Reset()
		{
			try
			{
				if (FilesToDeleteOnExit != null)
				{
					// TryTake empties the bag, so calling again later deletes nothing twice.
					while (FilesToDeleteOnExit.TryTake(out string tempFile))
						TryDelete(tempFile);
				}
			}
			catch (Exception)
			{
			}
		}

		public void Dispose()
		{
			Reset();
		}
	}
}
