using Finkit.ManicTime.Shared.Logging;
using JumpList.Automatic;
using System;
using System.IO;
using System.Threading;

namespace Plugins.CustomTitle
{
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

		private EventHandler changed;

		private FileSystemWatcher fileSystemWatcher;

		private FileSystemWatcher oldFileSystemWatcher;

		private readonly string filePath;

		private readonly string fileName;

		private readonly string directoryPath;

		private readonly string oldDirectoryPath;

		public event EventHandler Changed
		{
			add
			{
				EventHandler eventHandler = changed;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					eventHandler = Interlocked.CompareExchange(ref changed, (EventHandler)Delegate.Combine(eventHandler2, value), eventHandler);
				}
				while ((object)eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = changed;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					eventHandler = Interlocked.CompareExchange(ref changed, (EventHandler)Delegate.Remove(eventHandler2, value), eventHandler);
				}
				while ((object)eventHandler != eventHandler2);
			}
		}

		public CustomTitleFileWatcher(string path)
		{
			syncObject = new object();
			changed = delegate
			{
			};
			filePath = path;
			fileName = Path.GetFileName(path);
			directoryPath = Path.GetDirectoryName(path);
			oldDirectoryPath = Path.GetDirectoryName(directoryPath);
		}

		public void Start()
		{
			lock (syncObject)
			{
				try
				{
					Stop();
					fileSystemWatcher = new FileSystemWatcher(oldDirectoryPath, fileName);
					fileSystemWatcher.Changed += OnFileChanged;
					fileSystemWatcher.Created += OnFileChanged;
					fileSystemWatcher.Deleted += OnFileChanged;
					fileSystemWatcher.Renamed += OnFileChanged;
					fileSystemWatcher.EnableRaisingEvents = true;
					fileSystemWatcher.IncludeSubdirectories = true;
					oldFileSystemWatcher = new FileSystemWatcher(oldDirectoryPath);
					oldFileSystemWatcher.Renamed += OnDirectoryChanged;
					oldFileSystemWatcher.EnableRaisingEvents = true;
					oldFileSystemWatcher.IncludeSubdirectories = true;
				}
				catch (Exception exception)
				{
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
				if (oldFileSystemWatcher != null)
				{
					oldFileSystemWatcher.EnableRaisingEvents = false;
					oldFileSystemWatcher.Renamed -= OnDirectoryChanged;
					oldFileSystemWatcher.Dispose();
					oldFileSystemWatcher = null;
				}
			}
		}

		private void OnFileChanged(object sender, FileSystemEventArgs e)
		{
			lock (syncObject)
			{
				if (fileSystemWatcher != null && string.Compare(e.FullPath, filePath, StringComparison.OrdinalIgnoreCase) == 0)
				{
					InvokeChanged();
				}
			}
		}

		private void OnDirectoryChanged(object sender, RenamedEventArgs e)
		{
			if ((string.Compare(e.OldFullPath, directoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName))) || (string.Compare(e.FullPath, directoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName))) || string.Compare(e.OldFullPath, filePath, StringComparison.OrdinalIgnoreCase) == 0)
			{
				InvokeChanged();
			}
		}

		private void InvokeChanged()
		{
			changed(this, EventArgs.Empty);
		}
	}
}
