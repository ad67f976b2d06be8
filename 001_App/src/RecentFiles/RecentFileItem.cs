namespace RecentFiles
{
	using System;
	using System.Drawing;
	using System.IO;

	/// <summary>
	/// Makes the list item of a recent file; null leaves the file out.
	/// </summary>
	internal delegate RecentFileItem ItemFactory(string path);

	internal sealed partial class RecentFilesListBox
	{
		/// <summary>
		/// The default item: the file's name, path, icon and last-modified time.
		/// </summary>
		private static RecentFileItem CreateItem(string path)
		{
			return new RecentFileItem(path);
		}
	}

	/// <summary>
	/// A recent file, or the placeholder shown when there is none: its title and a description in
	/// place of the path.
	/// </summary>
	internal sealed class RecentFileItem : IDisposable
	{
		private readonly string title;
		private readonly string path;
		private readonly string lastModified;
		private readonly bool empty;
		private Image image;

		public RecentFileItem(string path)
		{
			this.path = path;
			title = System.IO.Path.GetFileName(path);
			lastModified = File.GetLastWriteTime(path).ToString();
			using (Icon icon = Icon.ExtractAssociatedIcon(path))
				image = icon.ToBitmap();
		}

		public RecentFileItem(string title, string description)
		{
			this.title = title;
			path = description;
			lastModified = string.Empty;
			empty = true;
		}

		public string Path
		{
			get { return path; }
		}

		public bool IsEmpty()
		{
			return empty;
		}

		public string GetTitle()
		{
			return title;
		}

		public string GetDisplayPath()
		{
			return path;
		}

		public Image GetImage()
		{
			return image;
		}

		public string GetLastModified()
		{
			return lastModified;
		}

		public string GetLastModifiedText()
		{
			return lastModified;
		}

		public void Dispose()
		{
			if (image != null)
			{
				image.Dispose();
				image = null;
			}
		}
	}
}
