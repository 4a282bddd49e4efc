/*
 * Raises Changed whenever one particular file, or the directory that holds it, is changed,
 * created, deleted or renamed. It also defines a small pair type that ties a jump-list destination
 * to a timestamp. Start builds two watchers rooted one level above the file's directory, with
 * subdirectories included. One watcher filters by file name, and the other reacts only to renames.
 * Stop tears both down under the same lock, and Start calls Stop first, so restarting replaces the
 * watchers rather than adding more.
 */
using Finkit.ManicTime.Shared.Logging;
using JumpList.Automatic;
using System;
using System.IO;

namespace Plugins.CustomTitle
{
	/// <summary>
	/// Immutable pair of a destination and the time recorded with it.
	/// </summary>
	public class AutomaticDestinationWithTimestamp
	{
		private readonly AutomaticDestination automaticDestination;

		private readonly DateTime timestamp;

		public AutomaticDestination AutomaticDestination => automaticDestination;

		public DateTime Timestamp => timestamp;

		public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
		{
			this.automaticDestination = automaticDestination;
			this.timestamp = timestamp;
		}
	}
	public class CustomTitleFileWatcher
	{
		private readonly object syncObject;

		private FileSystemWatcher fileSystemWatcher;

		private FileSystemWatcher parentDirectoryWatcher;

		private readonly string filePath;

		private readonly string fileName;

		private readonly string directoryPath;

		private readonly string parentDirectoryPath;

		public event EventHandler Changed = delegate { };

		public CustomTitleFileWatcher(string path)
		{
			syncObject = new object();
			filePath = path;
			fileName = Path.GetFileName(path);
			directoryPath = Path.GetDirectoryName(path);
			// The watchers are rooted here so that renaming the file's own directory is still
			// seen; for example, "C:\a\b\t.txt" gives directory "C:\a\b" and parent "C:\a".
			parentDirectoryPath = Path.GetDirectoryName(directoryPath);
		}

		public void Start()
		{
			lock (syncObject)
			{
				try
				{
					Stop();
					fileSystemWatcher = new FileSystemWatcher(parentDirectoryPath, fileName);
					fileSystemWatcher.Changed += OnFileChanged;
					fileSystemWatcher.Created += OnFileChanged;
					fileSystemWatcher.Deleted += OnFileChanged;
					fileSystemWatcher.Renamed += OnFileChanged;
					fileSystemWatcher.EnableRaisingEvents = true;
					fileSystemWatcher.IncludeSubdirectories = true;
					parentDirectoryWatcher = new FileSystemWatcher(parentDirectoryPath);
					parentDirectoryWatcher.Renamed += OnDirectoryChanged;
					parentDirectoryWatcher.EnableRaisingEvents = true;
					parentDirectoryWatcher.IncludeSubdirectories = true;
				}
				catch (Exception exception)
				{
					// Setup failures are logged and not thrown to the caller.
					ApplicationLog.WriteError(exception);
				}
			}
		}

		public void Stop()
		{
			lock (syncObject)
			{
				if (fileSystemWatcher != null)
				{
					fileSystemWatcher.EnableRaisingEvents = false;
					fileSystemWatcher.Changed -= OnFileChanged;
					fileSystemWatcher.Dispose();
					fileSystemWatcher.Created -= OnFileChanged;
					fileSystemWatcher.Renamed -= OnFileChanged;
					fileSystemWatcher.Deleted -= OnFileChanged;
					fileSystemWatcher = null;
				}
				if (parentDirectoryWatcher != null)
				{
					parentDirectoryWatcher.EnableRaisingEvents = false;
					parentDirectoryWatcher.Renamed -= OnDirectoryChanged;
					parentDirectoryWatcher.Dispose();
					parentDirectoryWatcher = null;
				}
			}
		}

		private void OnFileChanged(object sender, FileSystemEventArgs e)
		{
			lock (syncObject)
			{
				// A null watcher means Stop already ran, so late events are dropped; the path
				// check discards files with the same name in other subdirectories, because the
				// filter matches by name only.
				if (fileSystemWatcher != null && string.Compare(e.FullPath, filePath, StringComparison.OrdinalIgnoreCase) == 0)
				{
					InvokeChanged();
				}
			}
		}

		private void OnDirectoryChanged(object sender, RenamedEventArgs e)
		{
			// Fires when the file's directory is renamed away or renamed into place while it holds
			// the file, or when the file itself is renamed away.
			if ((string.Compare(e.OldFullPath, directoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName))) || (string.Compare(e.FullPath, directoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName))) || string.Compare(e.OldFullPath, filePath, StringComparison.OrdinalIgnoreCase) == 0)
			{
				InvokeChanged();
			}
		}

		private void InvokeChanged()
		{
			// The empty default handler lets this call run without a null check.
			Changed(this, EventArgs.Empty);
		}
	}
}
