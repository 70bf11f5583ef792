using System.Collections.Generic;
using System.IO;

namespace FitnessSyncerLibrary
{
	// Hands each file created, changed or renamed under path, subfolders included, whose extension
	// is listed, to the uploader.
	public class FileWatcher
	{
		private FileSystemWatcher watcher;

		public FileWatcher(Uploader uploader, string path, List<string> extensions) {
			this.watcher = new FileSystemWatcher(path);
			this.watcher.IncludeSubdirectories = true;
			FileSystemEventHandler changed = delegate(object sender, FileSystemEventArgs e) {
				if (extensions.Contains(Path.GetExtension(e.FullPath).TrimStart('.').ToLower())) {
					uploader.addFile(e.FullPath);
				}
			};
			this.watcher.Created += changed;
			this.watcher.Changed += changed;
			this.watcher.Renamed += changed.Invoke;
			this.watcher.EnableRaisingEvents = true;
		}

		public void stop() {
			this.watcher.EnableRaisingEvents = false;
			this.watcher.Dispose();
		}
	}
}
