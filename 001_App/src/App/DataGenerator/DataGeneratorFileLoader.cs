/*
 * Builds the recent-files list entries for data generator project files. For each path it fills an
 * item from the file's name, folder and write time, then scans the XML for the first Settings
 * element and reads the connection string, provider, category and database name from it. The
 * provider turns the connection string into a builder whose server and port become the target
 * location. A Settings block with no provider or no connection string, or with a bad category,
 * drops the file by returning null. Malformed XML instead keeps the partly filled item.
 */
using System;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Xml;
using Devart.DbForge;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Common.Utils;
using RecentProjects;
using Styling;

namespace App.DataGenerator
{
	class DataGeneratorFileLoader: RecentFilesListBox
	{
		public DataGeneratorFileLoader(IIocContainer container, ThemeDefaults theme)
			: base(container, theme)
		{
		}

		protected override RecentFileItem LoadFileInfo(string fileName)
		{
			RecentFileItem item = new RecentFileItem();
			// The project is one side of the item (the data generator) and its database the other.
			item.FullPath = fileName;
			item.Name = Path.GetFileName(fileName);
			item.Description = Path.GetDirectoryName(fileName);
			// ToString here gives the write time as text in the current culture's default date
			// format.
			item.LastModified = File.GetLastWriteTime(fileName).ToString();
			item.SourceCaption = " ";
			item.SourceLocation = "            dbForge";
			item.SourceType = StorageType.Type;
			item.TargetType = StorageType.Database;
			item.SourceSchemaName = " ";
			// This overwrites the placeholder caption set above.
			item.SourceCaption = "Data Generator";

			XmlReader settingsReader = null;
			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(new StreamReader(fileName));
				// With no resolver, the reader does not fetch external entities or DTDs.
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;
				reader.MoveToContent();
				while (reader.Read())
				{
					if (reader.Name == "Settings")
					{
						// ReadSubtree confines ReadSettings to this element, so its loop ends at
						// the closing Settings tag rather than the end of the file.
						settingsReader = reader.ReadSubtree();
						try
						{
							this.ReadSettings(settingsReader, item);
						}
						catch (InvalidOperationException) { return null; }
						catch (FormatException) { return null; }
						// Only the first Settings element is read; any later ones are ignored.
						break;
					}
				}
			}
			catch (XmlException)
			{
			}
			catch (InvalidOperationException)
			{
			}
			finally
			{
				// The subtree reader is closed before the outer reader, and closing the outer
				// reader also closes the StreamReader it wraps.
				if (settingsReader != null)
					settingsReader.Close();
				if (reader != null)
					reader.Close();
			}
			return item;
		}

		private void ReadSettings(XmlReader reader, RecentFileItem item)
		{
			string connectionString = string.Empty;
			IDatabaseProvider provider = null;
			// A later element with the same name overwrites an earlier value.
			while (reader.Read())
			{
				if (reader.Name == "ConnectionString")
				{
					connectionString = reader.ReadString();
				}
				else if (reader.Name == "Provider")
				{
					provider = ReadProvider(reader);
				}
				else if (reader.Name == "CategoryId")
				{
					item.TargetCategoryId = new Guid(reader.ReadString());
				}
				else if (reader.Name == "DatabaseName")
				{
					item.TargetSchemaName = reader.ReadString();
				}
			}
			// LoadFileInfo catches this exception and returns null, so the file is left out of the
			// list.
			if (provider == null || string.IsNullOrEmpty(connectionString))
			{
				throw new InvalidOperationException();
			}
			ReadServer(connectionString, item, provider);
		}

		protected override string GetTitle(StorageType storageType)
		{
			if (storageType == StorageType.Type)
				return string.Empty;
			return base.GetTitle(storageType);
		}

		protected override Image GetImage(StorageType storageType)
		{
			if (storageType == StorageType.Type)
				return Resource.data_generator;
			return base.GetImage(storageType);
		}

		private static IDatabaseProvider ReadProvider(XmlReader reader)
		{
			try
			{
				// The provider is looked up by the element's text. A MessageException from the
				// lookup yields null, which ReadSettings then rejects.
				return ServiceManager.GetService<IDatabaseProviderService>()[reader.ReadString()];
			}
			catch (MessageException)
			{
			}
			return null;
		}

		private static void ReadServer(string connectionString, RecentFileItem item, IDatabaseProvider provider)
		{
			// The provider, cast to IFactory, creates its own connection string builder under the
			// name ConnectionString.
			DbConnectionStringBuilder builder = (DbConnectionStringBuilder)((IFactory)provider).CreateObject("ConnectionString");
			try
			{
				builder.ConnectionString = connectionString;
				object server;
				// Tries keys in this order, Data Source, then Server, then Host; the first present
				// wins. If none is found, the address is empty.
				if (!builder.TryGetValue("Data Source", out server) && !builder.TryGetValue("Server", out server))
					builder.TryGetValue("Host", out server);
				object port;
				// For example, Server=db1;Port=3306 gives db1:3306. With no server key,
				// Convert.ToString of null is an empty string, so only :3306 would remain.
				string address = Convert.ToString(server);
				if (builder.TryGetValue("Port", out port))
					address += string.Format(":{0}", port);
				item.TargetLocation = address;
			}
			catch (ArgumentException ex)
			{
				// If the builder rejects the connection string, TargetLocation stays unset but the
				// item is still returned.
				Tracer.WriteException(ex);
			}
			catch (NotSupportedException ex)
			{
				Tracer.WriteException(ex);
			}
		}
	}
}
