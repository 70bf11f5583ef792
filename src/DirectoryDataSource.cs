/*
 * Backs a single-column table with an in-memory list of directory paths. Add, remove and clear
 * change the list and then reload the table so the view matches it, and the two overrides give the
 * table its row count and cell text.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace FitnessSyncerUploaderMac
{
	[Register("DirectoryDataSource")]
	class DirectoryDataSource : NSTableViewDataSource
	{
		private NSTableView table;
		private List<string> data = new List<string>();

		public DirectoryDataSource(NSTableView table) {
			this.table = table;
		}

		public void addDirectory(string directory) {
			data.Add(directory);
			table.ReloadData();
			table.ScrollRowToVisible(data.Count - 1);
		}

		public void removeDirectory(int row) {
			data.RemoveAt(row);
			table.ReloadData();
			if (data.Count != 0) {
				table.ScrollRowToVisible(data.Count - 1);
			}
		}

		/// <summary>
		/// Returns the live list, not a copy, so callers see later changes.
		/// </summary>
		public List<string> getItems() {
			return data;
		}

		public void clear() {
			this.data.Clear();
			this.table.ReloadData();
		}

		public override nint GetRowCount(NSTableView tableView)
		{
			return data.Count;
		}

		public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			return new NSString(data[(int)row]);
		}
	}
}
