/*
 * Shows recent comparison documents as a custom-drawn list, with each row painting its source and
 * target storage (database, snapshot or version control) on either side of an arrow.
 * RecentFileItem.Load parses the start of each document's XML into an item, reading Properties,
 * Source, Target and then schema mappings. LoadRecentFiles keeps only files whose extension equals
 * TypeName, stops at the configured MRU count, and adds a placeholder when nothing loads.
 * Measuring and painting share layout helpers, so row heights and drawn positions agree. Clicking
 * a title opens the file or activates its window. Refreshes come from the recent-file provider's
 * ListChanged event, or wait in refreshPending for a one-second timer while the control cannot
 * take focus.
 */
namespace RecentProjects
{
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Controls;
	using Devart.DbForge;
	using Devart.DbForge.Snapshot;
	using Devart.Shell;
	using Devart.Shell.Common;
	using Devart.Shell.Common.Utils;
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.IO;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Xml;
	using Styling;

	internal partial class RecentFilesListBox : ActionListBox, IRecentFilesView
	{
		/// <summary>
		/// Holds the parsed summary of one comparison document, and the list stores these directly
		/// as its items. The side-specific readers below fill either the Source or the Target
		/// properties, chosen by an isSourceReader flag.
		/// </summary>
		internal sealed class RecentFileItem
		{
			/// <summary>
			/// Load uses this form and fills every other property while parsing.
			/// </summary>
			public RecentFileItem()
			{
				SourceType = StorageType.Unknown;
				TargetType = StorageType.Unknown;
			}

			/// <summary>
			/// Used for the placeholder entry, whose storage types are both None. PaintItem,
			/// MeasureItemSize and IndexFromPointCustom treat that pair as a text-only row that
			/// cannot be clicked.
			/// </summary>
			public RecentFileItem(StorageType sourceType, StorageType targetType, string name, string description)
			{
				SourceType = sourceType;
				TargetType = targetType;
				Name = name;
				Description = description;
			}

			internal bool IsValid
			{
				get
				{
					// A file whose Source or Target element was empty keeps the Unknown type set
					// by the constructor and so is never valid; nor is Project storage, which the
					// list cannot show.
					return SourceType != StorageType.Unknown && TargetType != StorageType.Unknown && SourceType != StorageType.Project && TargetType != StorageType.Project && !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Description) && (!string.IsNullOrEmpty(SourceLocation) || !string.IsNullOrEmpty(TargetLocation) || !string.IsNullOrEmpty(SourceSchemaName) || !string.IsNullOrEmpty(TargetSchemaName));
				}
			}

			/// <summary>
			/// OnItemClicked passes this to the editor, and ignores items where it is empty, such
			/// as the placeholder.
			/// </summary>
			public string FullPath { get; set; }

			public string Description { get; set; }

			public string Name { get; set; }

			public string SourceLocation { get; set; }

			public string TargetLocation { get; set; }

			public Guid SourceCategoryId { get; set; }

			public Guid TargetCategoryId { get; set; }

			public string SourceSchemaName { get; set; }

			public string TargetSchemaName { get; set; }

			public string SourceCaption { get; set; }

			public string TargetCaption { get; set; }

			/// <summary>
			/// The file's last write time as text, which PaintItem draws right-aligned beside the
			/// title.
			/// </summary>
			public string LastModified { get; set; }

			public DateTime ModifiedDate { get; set; }

			public ISnapshotInfo SourceSnapshotInfo { get; set; }

			public ISnapshotInfo TargetSnapshotInfo { get; set; }

			public StorageType SourceType { get; set; }

			public StorageType TargetType { get; set; }

			/// <summary>
			/// Returns null for a missing file, an unexpected element order, an unknown database
			/// provider, a Source storage of None, or an item that fails IsValid. The root must be
			/// CompareDocument, and its first three children must be Properties, Source and Target
			/// in that order. Each section is read through a subtree reader so that its contents
			/// are used up before the outer reader steps on. Schema mappings are scanned only when
			/// neither side named a schema.
			/// </summary>
			internal static RecentFileItem Load(ISnapshotInfoReader snapshotInfoReader, string fileName)
			{
				if (!File.Exists(fileName))
				{
					return null;
				}
				RecentFileItem item = new RecentFileItem();
				item.FullPath = fileName;
				// Name and Description split the path, so C:\Work\a.cmp gives Name "a.cmp" and
				// Description "C:\Work".
				item.Name = Path.GetFileName(fileName);
				item.Description = Path.GetDirectoryName(fileName);
				item.LastModified = File.GetLastWriteTime(fileName).ToString();
				XmlReader subtreeReader = null;
				XmlTextReader reader = null;
				try
				{
					reader = new XmlTextReader(new StreamReader(fileName));
					// With no resolver, external entities and DTD references in the document are
					// not fetched.
					reader.XmlResolver = null;
					// Dropping whitespace nodes lets each Read land directly on the next element,
					// which the Name checks after each Read depend on.
					reader.WhitespaceHandling = WhitespaceHandling.None;
					// Skips the declaration and any comments so that the root check sees the root
					// element.
					reader.MoveToContent();
					if (string.Compare(reader.Name, "CompareDocument", StringComparison.OrdinalIgnoreCase) != 0)
					{
						return null;
					}
					// Steps into the root, whose first child must be Properties.
					reader.Read();
					if (string.Compare(reader.Name, "Properties", StringComparison.OrdinalIgnoreCase) != 0)
					{
						return null;
					}
					IDatabaseProvider databaseProvider = null;
					// An empty Properties element leaves the provider null, so the file is
					// rejected below.
					if (!reader.IsEmptyElement && (subtreeReader = reader.ReadSubtree()) != null)
					{
						// The provider found here later builds the connection-string parser for
						// both sides.
						databaseProvider = ReadDatabaseProvider(reader);
						subtreeReader.Close();
						subtreeReader = null;
					}
					if (databaseProvider == null)
					{
						return null;
					}
					// Steps to the next sibling, which must be Source.
					reader.Read();
					if (string.Compare(reader.Name, "Source", StringComparison.OrdinalIgnoreCase) != 0)
					{
						return null;
					}
					if (!reader.IsEmptyElement && (subtreeReader = reader.ReadSubtree()) != null)
					{
						// Puts the subtree reader on the Source element itself so that
						// ReadStorageType can read its Type attribute.
						subtreeReader.MoveToContent();
						item.SourceType = ReadStorageType(subtreeReader);
						if (item.SourceType == StorageType.None)
						{
							return null;
						}
						// Fills the source side's location, schema, category and snapshot data
						// from the child elements.
						ReadStorage(snapshotInfoReader, subtreeReader, item, true, databaseProvider);
						// Closing the subtree reader leaves the outer reader on the end of Source,
						// so the next Read reaches Target.
						subtreeReader.Close();
						subtreeReader = null;
					}
					reader.Read();
					if (string.Compare(reader.Name, "Target", StringComparison.OrdinalIgnoreCase) != 0)
					{
						return null;
					}
					if (!reader.IsEmptyElement && (subtreeReader = reader.ReadSubtree()) != null)
					{
						subtreeReader.MoveToContent();
						item.TargetType = ReadStorageType(subtreeReader);
						// Reads Target the same way as Source, but with isSourceReader false so
						// the values go to the target properties.
						ReadStorage(snapshotInfoReader, subtreeReader, item, false, databaseProvider);
						if (item.TargetType == StorageType.None)
						{
							return null;
						}
						subtreeReader.Close();
						subtreeReader = null;
					}
					// When neither side has a schema, the Object entries decide the caption.
					// Exactly one included pair with both names is shown as that schema pair. Any
					// other count, zero included, shows the multiple-schemas caption on both
					// sides.
					if (string.IsNullOrEmpty(item.SourceSchemaName) && string.IsNullOrEmpty(item.TargetSchemaName))
					{
						List<KeyValuePair<string, string>> schemaMappings = new List<KeyValuePair<string, string>>();
						// The depth checks keep the scan to Object elements nested in the first
						// Schemas element of the first Mapping element, and both breaks below end
						// the scan after that.
						while (reader.Read())
						{
							if (reader.Name == "Mapping" && reader.NodeType == XmlNodeType.Element)
							{
								int mappingDepth = reader.Depth;
								while (reader.Read() && reader.Depth > mappingDepth)
								{
									if (!(reader.Name == "Schemas") || reader.NodeType != XmlNodeType.Element)
									{
										continue;
									}
									int schemasDepth = reader.Depth;
									while (reader.Read() && reader.Depth > schemasDepth)
									{
										if (!(reader.Name == "Object") || reader.NodeType != XmlNodeType.Element)
										{
											continue;
										}
										string sourceName = null;
										if (reader.MoveToAttribute("SourceName"))
										{
											sourceName = reader.Value;
										}
										string targetName = null;
										if (reader.MoveToAttribute("TargetName"))
										{
											targetName = reader.Value;
										}
										// A missing Included attribute counts as included. An
										// unparsable value counts as excluded, because TryParse
										// writes false when it fails.
										bool included = true;
										if (reader.MoveToAttribute("Included"))
										{
											bool.TryParse(reader.Value, out included);
										}
										if (included && !string.IsNullOrEmpty(sourceName) && !string.IsNullOrEmpty(targetName))
										{
											schemaMappings.Add(new KeyValuePair<string, string>(sourceName, targetName));
										}
									}
									break;
								}
								break;
							}
						}
						// For example, one Object with SourceName "dbo" and TargetName "dbo"
						// captions both sides "Schema:" with the value dbo, while two such objects
						// give the multiple-schemas caption and no schema values.
						if (schemaMappings.Count == 1)
						{
							item.SourceSchemaName = schemaMappings[0].Key;
							item.TargetSchemaName = schemaMappings[0].Value;
							item.SourceCaption = GlossaryRes.Schema + ":";
							item.TargetCaption = GlossaryRes.Schema + ":";
						}
						else
						{
							item.SourceCaption = SR.MultipleSchemas;
							item.TargetCaption = SR.MultipleSchemas;
						}
					}
					// Documents that parsed without error but lack required parts still yield null
					// here.
					if (item.IsValid)
					{
						return item;
					}
					return null;
				}
				catch (Exception ex)
				{
					// Malformed XML, reader state errors, a bad Category GUID (FormatException)
					// and a file that cannot be opened mark a file as unreadable; any other
					// exception propagates to the caller.
					if (!(ex is XmlException) && !(ex is InvalidOperationException) && !(ex is FormatException) && !(ex is IOException) && !(ex is UnauthorizedAccessException))
					{
						throw;
					}
					return null;
				}
				finally
				{
					// Covers early returns and exceptions that happen while a section reader is
					// still open.
					if (subtreeReader != null)
					{
						subtreeReader.Close();
					}
					if (reader != null)
					{
						reader.Close();
					}
				}
			}

			/// <summary>
			/// Scans forward to the first element named DatabaseProvider, ignoring case, and looks
			/// up its text in the provider service. A MessageException from the lookup ends the
			/// scan, and so does reaching the end of input; both yield null.
			/// </summary>
			private static IDatabaseProvider ReadDatabaseProvider(XmlReader reader)
			{
				while (reader.Read())
				{
					if (reader.NodeType != XmlNodeType.Element || string.Compare(reader.Name, "DatabaseProvider", StringComparison.OrdinalIgnoreCase) != 0)
					{
						continue;
					}
					try
					{
						return ServiceManager.GetService<IDatabaseProviderService>()[reader.ReadString()];
					}
					catch (MessageException)
					{
						break;
					}
				}
				return null;
			}

			/// <summary>
			/// Maps the current element's Type attribute to a storage type. A missing attribute or
			/// any unlisted value, empty included, maps to Database. MoveToElement moves the reader
			/// back from the attribute to the element so the caller's next Read walks the children.
			/// </summary>
			private static StorageType ReadStorageType(XmlReader reader)
			{
				string text = string.Empty;
				if (reader.HasAttributes && reader.MoveToAttribute("Type"))
				{
					text = reader.Value;
					reader.MoveToElement();
				}
				switch (text)
				{
				case "Project":
					return StorageType.Project;
				case "Snapshot":
					return StorageType.Snapshot;
				case "VersionControl":
					return StorageType.VersionControl;
				default:
					return StorageType.Database;
				}
			}

			/// <summary>
			/// Walks every element inside one Source or Target section and dispatches on its name,
			/// writing into the side chosen by isSourceReader. A section that contains a Connection
			/// element gets a revision suffix appended to its schema text. The suffix is the latest
			/// revision by default, the local copy when IsLocal appears, or the formatted Revision
			/// value; the last of these elements read wins.
			/// </summary>
			private static void ReadStorage(ISnapshotInfoReader snapshotInfoReader, XmlReader reader, RecentFileItem info, bool isSourceReader, IDatabaseProvider currentFileDatabaseProvider)
			{
				string workingFolder = null;
				bool hasConnection = false;
				string revisionSuffix = " (" + StudioSR.LatestRevision + ")";
				while (reader.Read())
				{
					if (reader.NodeType != XmlNodeType.Element)
					{
						continue;
					}
					switch (reader.Name)
					{
					case "ConnectionString":
						ReadConnectionString(reader, info, isSourceReader, currentFileDatabaseProvider);
						break;
					case "Schema":
						if (isSourceReader)
						{
							info.SourceSchemaName = reader.ReadString();
						}
						else
						{
							info.TargetSchemaName = reader.ReadString();
						}
						break;
					case "Path":
						// A Path element names a snapshot file directly. Its value is also stored
						// as the working folder, but the File case below uses the working folder
						// only after a Connection element.
						workingFolder = reader.ReadString();
						ReadSnapshotFile(snapshotInfoReader, workingFolder, info, isSourceReader);
						break;
					case "Category":
						if (isSourceReader)
						{
							info.SourceCategoryId = new Guid(reader.ReadString());
						}
						else
						{
							info.TargetCategoryId = new Guid(reader.ReadString());
						}
						break;
					case "Connection":
						// ReadConnection consumes the Connection element's children and returns
						// its WorkingFolder, which is the base for a following File element.
						workingFolder = ReadConnection(reader, info, isSourceReader);
						hasConnection = true;
						break;
					case "File":
					{
						// After a Connection element, File is relative to the working folder, so
						// folder C:\Repo and File db\s.snap give C:\Repo\db\s.snap. Without a
						// Connection element the File value is used as given.
						string path = (hasConnection ? Path.Combine(workingFolder, reader.ReadString()) : reader.ReadString());
						ReadSnapshotFile(snapshotInfoReader, path, info, isSourceReader);
						break;
					}
					case "IsLocal":
						revisionSuffix = " (" + StudioSR.LocalCopy + ")";
						break;
					case "Revision":
						revisionSuffix = " (" + string.Format(StudioSR.SpecifiedRevision, reader.ReadString()) + ")";
						break;
					}
				}
				// The suffix is added after the loop, so an IsLocal or Revision element that comes
				// after Schema still applies. If no schema was read, the value becomes just the
				// suffix.
				if (hasConnection)
				{
					if (isSourceReader)
					{
						info.SourceSchemaName = info.SourceSchemaName + revisionSuffix;
					}
					else
					{
						info.TargetSchemaName = info.TargetSchemaName + revisionSuffix;
					}
				}
			}

			/// <summary>
			/// Reads until the next node named Connection or the end of input. Returns the last
			/// WorkingFolder text found, or null when there is none.
			/// </summary>
			private static string ReadConnection(XmlReader reader, RecentFileItem info, bool isSourceReader)
			{
				string result = null;
				while (reader.Read() && reader.Name != "Connection")
				{
					if (reader.NodeType != XmlNodeType.Element)
					{
						continue;
					}
					if (reader.Name == "TfsConnection")
					{
						reader.MoveToContent();
					}
					else if (reader.Name == "WorkingFolder")
					{
						result = reader.ReadString();
					}
				}
				return result;
			}

			/// <summary>
			/// The location shown is the file name without its extension, even when the file no
			/// longer exists. Only an existing file is read for snapshot details. A non-null
			/// snapshot result replaces that side's schema name with the snapshot's database name.
			/// </summary>
			private static void ReadSnapshotFile(ISnapshotInfoReader snapshotInfoReader, string fileName, RecentFileItem info, bool isSourceReader)
			{
				if (isSourceReader)
				{
					info.SourceLocation = Path.GetFileNameWithoutExtension(fileName);
				}
				else
				{
					info.TargetLocation = Path.GetFileNameWithoutExtension(fileName);
				}
				if (!File.Exists(fileName))
				{
					return;
				}
				if (isSourceReader)
				{
					info.SourceSnapshotInfo = snapshotInfoReader.ReadSnapshotInfo(fileName);
					if (info.SourceSnapshotInfo != null)
					{
						info.SourceSchemaName = info.SourceSnapshotInfo.DatabaseName;
					}
				}
				else
				{
					info.TargetSnapshotInfo = snapshotInfoReader.ReadSnapshotInfo(fileName);
					if (info.TargetSnapshotInfo != null)
					{
						info.TargetSchemaName = info.TargetSnapshotInfo.DatabaseName;
					}
				}
			}

			/// <summary>
			/// Parses the element's text with the provider's own connection-string builder and
			/// shows the host as the location. The host comes from Data Source, else Server, else
			/// Host, with ":port" added when a Port key exists. For example, "Server=db1;Port=3306"
			/// gives "db1:3306". Parse failures are traced and leave the location unset.
			/// </summary>
			private static void ReadConnectionString(XmlReader reader, RecentFileItem info, bool isSourceConnection, IDatabaseProvider currentFileDatabaseProvider)
			{
				DbConnectionStringBuilder dbConnectionStringBuilder = (DbConnectionStringBuilder)((IFactory)currentFileDatabaseProvider).CreateObject("ConnectionString");
				try
				{
					dbConnectionStringBuilder.ConnectionString = reader.ReadString();
					object host;
					if (!dbConnectionStringBuilder.TryGetValue("Data Source", out host) && !dbConnectionStringBuilder.TryGetValue("Server", out host))
					{
						dbConnectionStringBuilder.TryGetValue("Host", out host);
					}
					object port;
					// When none of the three keys is present, host stays null and Convert.ToString
					// yields an empty string.
					string location = Convert.ToString(host);
					if (dbConnectionStringBuilder.TryGetValue("Port", out port))
					{
						location += $":{port}";
					}
					if (isSourceConnection)
					{
						info.SourceLocation = location;
					}
					else
					{
						info.TargetLocation = location;
					}
				}
				catch (ArgumentException e)
				{
					Tracer.WriteException(e);
				}
				catch (NotSupportedException e)
				{
					Tracer.WriteException(e);
				}
			}
		}

		/// <summary>
		/// Holds the image and the name in parentheses for one category, built once per id by
		/// GetCategoryBadge.
		/// </summary>
		private class CategoryBadge
		{
			public Guid CategoryId
			{
				get;
				private set;
			}

			public Image Image
			{
				get;
				private set;
			}

			public string Name
			{
				get;
				private set;
			}

			public CategoryBadge(Guid categoryId, Image image, string name)
			{
				CategoryId = categoryId;
				Image = image;
				Name = name;
			}
		}

		/// <summary>
		/// CreateBrushes recreates these drawing objects on each Theme assignment, and Dispose
		/// releases them.
		/// </summary>
		private SolidBrush titleBrush;

		private SolidBrush pathBrush;

		private SolidBrush labelBrush;

		private SolidBrush valueBrush;

		private Pen focusPen;

		private SolidBrush selectionBrush;

		/// <summary>
		/// CreateBrushes resets both separator end colours to BackColor, so the separator fades
		/// into the background at each end.
		/// </summary>
		private Color separatorStartColor = Color.White;

		private Color separatorEndColor = Color.White;

		/// <summary>
		/// The gap in pixels between an icon and the arrow or text beside it; a full row uses it
		/// four times.
		/// </summary>
		private int imageSpacing = 10;

		/// <summary>
		/// MinimalSize takes its height from this field, and CalculateMinimalWidth overwrites the
		/// field with the widest row it needs.
		/// </summary>
		private Size minimalSize = new Size(1000, 300);

		private ThemeDefaults theme;

		private BackgroundFrame frame;

		private Image databaseImage;

		private Image snapshotImage;

		private Image versionControlImage;

		private Image arrowImage;

		private StringFormat ellipsisFormat;

		private StringFormat pathFormat;

		/// <summary>
		/// The larger of the database and snapshot icon dimensions, so every row reserves the same
		/// icon slot.
		/// </summary>
		private int imageHeight;

		private int imageWidth;

		/// <summary>
		/// Paths of files whose editor open has started but whose window has not yet been created.
		/// The control listens to WindowCreated only while this list is non-empty.
		/// </summary>
		private IList<string> openingFiles;

		/// <summary>
		/// Resolved only when the container has it registered, so it may stay null.
		/// </summary>
		private ISnapshotInfoReader snapshotInfoReader;

		private ICategoryService categoryService;

		/// <summary>
		/// Caches badges by category id. Ids without a category are not cached and are looked up
		/// again on each paint.
		/// </summary>
		private Dictionary<Guid, CategoryBadge> categoryBadges;

		/// <summary>
		/// Ticks every second after SubscribeToDocuments starts it, and applies a refresh deferred
		/// through refreshPending.
		/// </summary>
		private Timer refreshTimer;

		private bool refreshPending;

		/// <summary>
		/// The upper bound on loaded items, read from the Shell MruItemsCount option.
		/// </summary>
		private int maxItemsCount;

		/// <summary>
		/// The extension, including its leading dot, that a recent file must have to be listed.
		/// </summary>
		private string typeName;

		public event EventHandler ContentResized;

		/// <summary>
		/// The width comes from CalculateMinimalWidth, which reloads the items as a side effect;
		/// the height is the stored minimal height.
		/// </summary>
		public Size MinimalSize => new Size(CalculateMinimalWidth(), minimalSize.Height);

		public ThemeDefaults Theme
		{
			get
			{
				return theme;
			}
			set
			{
				// Setting the theme rebuilds the brushes and repaints the control.
				theme = value;
				CreateBrushes(theme);
				Invalidate();
			}
		}

		public string TypeName
		{
			get
			{
				return typeName;
			}
			set
			{
				typeName = value;
			}
		}

		public BackgroundFrame Frame
		{
			get
			{
				return frame;
			}
			set
			{
				frame = value;
			}
		}

		/// <summary>
		/// A null theme falls back to the default theme. The icon slot takes the larger of the
		/// database and snapshot icon dimensions; the version-control icon is not measured.
		/// Subscribing to documents happens either at once or when the document service is created.
		/// The MRU limit is read here and kept current through OptionsChanged.
		/// </summary>
		public RecentFilesListBox(IIocContainer iocContainer, ThemeDefaults theme)
		{
			if (theme == null)
			{
				theme = new ThemeDefaults();
			}
			if (iocContainer.IsRegistered<ISnapshotInfoReader>())
			{
				snapshotInfoReader = iocContainer.Resolve<ISnapshotInfoReader>();
			}
			Theme = theme;
			openingFiles = new List<string>();
			BorderStyle = BorderStyles.NoBorder;
			VariableItemHeight = true;
			Size = new Size(250, 300);
			PaintItemBorder = true;
			pathFormat = new StringFormat();
			pathFormat.Trimming = StringTrimming.EllipsisPath;
			pathFormat.FormatFlags = StringFormatFlags.NoWrap;
			ellipsisFormat = new StringFormat();
			ellipsisFormat.Trimming = StringTrimming.EllipsisCharacter;
			ellipsisFormat.FormatFlags = StringFormatFlags.NoWrap;
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			imageHeight = 0;
			databaseImage = MiscUtils.GetBitmap(entryAssembly, "database.png");
			versionControlImage = MiscUtils.GetBitmap(entryAssembly, "version_control.png");
			arrowImage = MiscUtils.GetBitmap(entryAssembly, "arrow.png");
			imageHeight = databaseImage.Height;
			snapshotImage = MiscUtils.GetBitmap(entryAssembly, "snapshot.png");
			if (snapshotImage.Height > imageHeight)
			{
				imageHeight = snapshotImage.Height;
			}
			imageWidth = databaseImage.Width;
			if (snapshotImage.Width > imageWidth)
			{
				imageWidth = snapshotImage.Width;
			}
			categoryBadges = new Dictionary<Guid, CategoryBadge>();
			SubscribeToDocuments();
			ReadMaxItemsCount();
			ServiceManager.Options.OptionsChanged += OnOptionsChanged;
		}

		/// <summary>
		/// WindowCreated is detached only while opens are pending, which matches how it was
		/// attached. The recent-file handler is detached only if the document service is loaded.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ellipsisFormat.Dispose();
				pathFormat.Dispose();
				titleBrush.Dispose();
				pathBrush.Dispose();
				labelBrush.Dispose();
				valueBrush.Dispose();
				focusPen.Dispose();
				selectionBrush.Dispose();
				ServiceManager.Options.OptionsChanged -= OnOptionsChanged;
				if (openingFiles.Count > 0)
				{
					ServiceManager.Windows.WindowCreated -= OnWindowCreated;
				}
				IRecentFileProvider recentFileProvider = (ServiceManager.IsServiceLoaded(typeof(IDocumentService)) ? (ServiceManager.Documents as IRecentFileProvider) : null);
				if (recentFileProvider != null)
				{
					recentFileProvider.ListChanged -= OnRecentFilesChanged;
				}
				if (refreshTimer != null)
				{
					refreshTimer.Dispose();
					refreshTimer = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// A row is as wide as the client area less any visible vertical scroll bar, and as tall as
		/// MeasureItemSize computes for that width.
		/// </summary>
		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			if (e.Graphics != null && e.Index >= 0 && e.Index < Items.Count)
			{
				int width = Width - (ScrollInfo.VScrollVisible ? SystemInformation.VerticalScrollBarWidth : 0);
				Size size = MeasureItemSize(e.Index, width);
				e.ItemHeight = size.Height;
				e.ItemWidth = width;
			}
		}

		/// <summary>
		/// Draws one row from top to bottom: the title with the last-modified text on the right,
		/// the folder path, then an icon band. The band holds the source icon, arrow and target
		/// icon, with labels, values and optional category badges beside them. The last row is
		/// stretched to the control's bottom so the frame background fills the space below it.
		/// Placeholder rows draw only their title and description.
		/// </summary>
		protected override void PaintItem(ListBoxDrawItemEventArgs e)
		{
			Graphics graphics = e.Graphics;
			Rectangle bounds = e.Bounds;
			if (e.Index == Items.Count - 1)
			{
				bounds.Height = Height - bounds.Top;
			}
			if (Frame != null)
			{
				Frame.DrawBackground(this, graphics, bounds, Point.Empty);
			}
			RecentFileItem item = (RecentFileItem)Items[e.Index];
			string description = item.Description;
			string name = item.Name;
			string targetLocation = item.TargetLocation;
			string sourceLocation = item.SourceLocation;
			string targetSchemaName = item.TargetSchemaName;
			string sourceSchemaName = item.SourceSchemaName;
			// Leaves room for a vertical scroll bar and a 10-pixel margin; width / 2 is the
			// horizontal centre of the icon band.
			int width = bounds.Width - (ScrollInfo.VScrollVisible ? SystemInformation.VerticalScrollBarWidth : 0) - 10;
			SizeF lastModifiedSize = graphics.MeasureString(StudioSR.LastModified + " " + item.LastModified, Theme.PathFont, width);
			// The title gets only the width left after the last-modified text, so a long name is
			// trimmed with an ellipsis instead of overlapping it.
			SizeF titleSize = MeasureTitle(graphics, name, width - (int)lastModifiedSize.Width);
			SizeF descriptionSize = graphics.MeasureString(description, Theme.PathFont, width, pathFormat);
			RectangleF titleRect = new RectangleF
			{
				X = bounds.Left + 5,
				Y = bounds.Top + 5,
				Width = titleSize.Width,
				Height = titleSize.Height
			};
			RectangleF descriptionRect = titleRect;
			descriptionRect.X = bounds.Left + 5;
			descriptionRect.Y = bounds.Top + titleSize.Height + 5f;
			descriptionRect.Width = bounds.Width;
			descriptionRect.Height = descriptionSize.Height;
			if (item.SourceType == StorageType.None && item.TargetType == StorageType.None)
			{
				graphics.DrawString(name, Theme.TitleFont, titleBrush, titleRect, ellipsisFormat);
				graphics.DrawString(description, Theme.PathFont, pathBrush, descriptionRect, ellipsisFormat);
				return;
			}
			bool drawSeparator = true;
			if (e.Index == SelectedIndex)
			{
				// The selection box spans the title, description, icon band and 20 pixels of
				// padding. Its upper two thirds are solid and its lower third is a gradient, so a
				// height of 90 gives a 60-pixel solid part and a 30-pixel gradient.
				Rectangle selectionRect = new Rectangle(bounds.Location, new Size(bounds.Width - 1, (int)descriptionRect.Bottom - bounds.Top + imageHeight + 5 + 15));
				int upperHeight = selectionRect.Height * 2 / 3;
				Rectangle gradientRect = new Rectangle(selectionRect.X + 1, selectionRect.Y + upperHeight, selectionRect.Width - 1, selectionRect.Height - upperHeight);
				Rectangle solidRect = new Rectangle(selectionRect.X + 1, selectionRect.Y + 1, selectionRect.Width - 1, upperHeight);
				LinearGradientBrush gradientBrush = new LinearGradientBrush(new Point(0, gradientRect.Top), new Point(0, gradientRect.Bottom), theme.SelectionStartColor, theme.SelectionEndColor);
				try
				{
					graphics.FillRectangle(gradientBrush, gradientRect);
					graphics.FillRectangle(selectionBrush, solidRect);
					if (Focused)
					{
						graphics.DrawRectangle(focusPen, selectionRect);
						// A focused selection draws the dotted focus frame instead of the
						// separator.
						drawSeparator = false;
					}
				}
				finally
				{
					gradientBrush.Dispose();
				}
			}
			if (drawSeparator)
			{
				// The separator fades from the background colour to SeparatorColor at the midpoint
				// and back again. It is drawn as two half lines below the row's content.
				int lineY = (int)descriptionRect.Y + 10;
				using (LinearGradientBrush leftBrush = new LinearGradientBrush(new Point((int)descriptionRect.X, lineY), new Point((int)((descriptionRect.X + descriptionRect.Width) * 0.5) + 1, lineY), separatorStartColor, Theme.SeparatorColor))
				using (LinearGradientBrush rightBrush = new LinearGradientBrush(new Point((int)((descriptionRect.X + descriptionRect.Width) * 0.5) - 1, lineY), new Point((int)descriptionRect.Right, lineY), Theme.SeparatorColor, separatorEndColor))
				using (Pen leftPen = new Pen(leftBrush))
				using (Pen rightPen = new Pen(rightBrush))
				{
					int separatorY = (int)(bounds.Y + titleSize.Height + descriptionSize.Height + imageHeight + 10f + 15f);
					int middleX = (int)((descriptionRect.X + descriptionRect.Width) * 0.5);
					graphics.DrawLine(leftPen, descriptionRect.X + 1f, separatorY, middleX, separatorY);
					graphics.DrawLine(rightPen, middleX, separatorY, (int)descriptionRect.X + descriptionRect.Width, separatorY);
				}
			}
			graphics.DrawString(name, Theme.TitleFont, titleBrush, titleRect, ellipsisFormat);
			graphics.DrawString(description, Theme.PathFont, pathBrush, descriptionRect, pathFormat);
			string sourceTitle = GetTitle(item.SourceType);
			string targetTitle = GetTitle(item.TargetType);
			// The label column is the widest of the Server, Snapshot and Database captions plus
			// one space. It stays 0 only if the target title text is empty.
			int labelWidth = 0;
			if (!string.IsNullOrEmpty(targetTitle))
			{
				labelWidth = GetLabelWidth(width, graphics);
			}
			int valueWidth = GetValueWidth((int)descriptionRect.Width, labelWidth);
			int lineHeight = (int)descriptionSize.Height;
			// The location line sits one line above the icon's vertical middle and the schema line
			// starts there, so the two lines straddle the icon's centre.
			int upperY = (int)(bounds.Y + descriptionSize.Height + titleSize.Height + imageHeight / 2 - lineHeight + 5f);
			int lowerY = (int)(bounds.Y + descriptionSize.Height + titleSize.Height + imageHeight / 2 + 5f);
			int valueHeight = (int)titleSize.Height;
			graphics.DrawImage(arrowImage, width / 2 - arrowImage.Width / 2, bounds.Y + (int)descriptionSize.Height + (int)titleSize.Height + 5 + (imageHeight - arrowImage.Height) / 2, arrowImage.Width, arrowImage.Height);
			Image sourceImage = GetImage(item.SourceType);
			Image targetImage = GetImage(item.TargetType);
			int imageY = bounds.Y + (int)descriptionSize.Height + (int)titleSize.Height + 5;
			// For example, with width 600, a 32-pixel arrow, spacing 10 and 48-pixel icons, the
			// arrow starts at 284, the source icon at 226 (300-16-10-48) and the target icon at
			// 326 (300+16+10).
			int sourceImageX = width / 2 - arrowImage.Width / 2 - imageSpacing - imageWidth;
			int targetImageX = width / 2 + arrowImage.Width / 2 + imageSpacing;
			graphics.DrawImage(sourceImage, sourceImageX, imageY, sourceImage.Width, sourceImage.Height);
			graphics.DrawImage(targetImage, targetImageX, imageY, targetImage.Width, targetImage.Height);
			// Target text starts one more spacing past the target icon slot, which is 326+48+10 =
			// 384 in the example above.
			int targetTextX = width / 2 + arrowImage.Width / 2 + imageSpacing + imageWidth + imageSpacing;
			if (!string.IsNullOrEmpty(targetLocation))
			{
				graphics.DrawString(targetTitle, Theme.UiFont, labelBrush, targetTextX, upperY);
			}
			// The second target line shows the parsed caption when one is set. Otherwise it shows
			// a Revision or Database label chosen by storage type.
			if (!string.IsNullOrEmpty(targetSchemaName) || item.TargetCaption != null)
			{
				graphics.DrawString(item.TargetCaption ?? ((item.TargetType == StorageType.VersionControl) ? StudioSR.StartPageRevision : StudioSR.Database), Theme.UiFont, labelBrush, targetTextX, lowerY);
			}
			int targetValueX = targetTextX + labelWidth;
			RectangleF targetLocationRect = new RectangleF(targetValueX, upperY, valueWidth, valueHeight);
			RectangleF targetSchemaRect = new RectangleF(targetValueX, lowerY, valueWidth, valueHeight);
			if (!string.IsNullOrEmpty(targetLocation))
			{
				graphics.DrawString(targetLocation, Theme.UiBoldFont, valueBrush, targetLocationRect, ellipsisFormat);
			}
			if (!string.IsNullOrEmpty(targetSchemaName))
			{
				graphics.DrawString(targetSchemaName, Theme.UiBoldFont, valueBrush, targetSchemaRect, ellipsisFormat);
			}
			// The source text is right-aligned against the source icon. Its left edge is pulled
			// back by the widest source value across all items, capped at the value width, plus
			// the label column, so source labels line up across rows.
			int sourceTextWidth = GetSourceTextWidth(graphics, width, (int)descriptionRect.Width);
			int sourceTextX = width / 2 - sourceTextWidth - labelWidth - imageSpacing - imageWidth - imageSpacing - arrowImage.Width / 2;
			if (!string.IsNullOrEmpty(sourceLocation))
			{
				graphics.DrawString(sourceTitle, Theme.UiFont, labelBrush, sourceTextX, upperY);
			}
			if (!string.IsNullOrEmpty(sourceSchemaName) || item.SourceCaption != null)
			{
				graphics.DrawString(item.SourceCaption ?? ((item.SourceType == StorageType.VersionControl) ? StudioSR.StartPageRevision : StudioSR.Database), Theme.UiFont, labelBrush, sourceTextX, lowerY);
			}
			int sourceValueX = sourceTextX + labelWidth;
			RectangleF sourceLocationRect = new RectangleF(sourceValueX, upperY, valueWidth, valueHeight);
			RectangleF sourceSchemaRect = new RectangleF(sourceValueX, lowerY, valueWidth, valueHeight);
			if (!string.IsNullOrEmpty(sourceLocation))
			{
				graphics.DrawString(sourceLocation, Theme.UiBoldFont, valueBrush, sourceLocationRect, ellipsisFormat);
			}
			if (!string.IsNullOrEmpty(sourceSchemaName))
			{
				graphics.DrawString(sourceSchemaName, Theme.UiBoldFont, valueBrush, sourceSchemaRect, ellipsisFormat);
			}
			// The badge image goes 8 pixels left of the icon's horizontal centre and 8 pixels
			// above its bottom edge. The badge name goes one line below the schema line, or on it
			// when that side has neither schema nor caption.
			if (item.SourceCategoryId != Guid.Empty)
			{
				DrawCategory(graphics, item.SourceCategoryId, new PointF(sourceImageX + sourceImage.Width / 2 - 8, imageY + sourceImage.Height - 8), new PointF(sourceTextX, lowerY + ((string.IsNullOrEmpty(sourceSchemaName) && string.IsNullOrEmpty(item.SourceCaption)) ? 0f : titleSize.Height)));
			}
			if (item.TargetCategoryId != Guid.Empty)
			{
				DrawCategory(graphics, item.TargetCategoryId, new PointF(targetImageX + targetImage.Width / 2 - 8, imageY + targetImage.Height - 8), new PointF(targetTextX, lowerY + ((string.IsNullOrEmpty(targetSchemaName) && string.IsNullOrEmpty(item.TargetCaption)) ? 0f : titleSize.Height)));
			}
			if (!string.IsNullOrEmpty(item.LastModified))
			{
				// Right-aligned 5 pixels in from the row's right edge, level with the title's top.
				graphics.DrawString(StudioSR.LastModified + " " + item.LastModified, Theme.PathFont, pathBrush, bounds.Width - lastModifiedSize.Width - 5f, titleRect.Y);
			}
		}

		/// <summary>
		/// Reports an item only when the point falls on its title text. Placeholder rows, points
		/// right of the title's width and points outside the title's vertical band give -1. The
		/// row's top is the sum of the measured heights of the rows from TopIndex up to the item.
		/// </summary>
		protected override int IndexFromPointCustom(int x, int y)
		{
			int index = base.IndexFromPoint(new Point(x, y));
			if (index >= Items.Count)
			{
				index = -1;
			}
			if (index >= 0)
			{
				if (((RecentFileItem)Items[index]).TargetType == StorageType.None && ((RecentFileItem)Items[index]).SourceType == StorageType.None)
				{
					index = -1;
					return index;
				}
				using (Graphics graphics = CreateGraphics())
				{
					// 65535 is wide enough that the title is measured without trimming.
					SizeF titleSize = MeasureTitle(graphics, ((RecentFileItem)Items[index]).Name, 65535);
					if ((int)titleSize.Width < x)
					{
						index = -1;
					}
					else
					{
						int top = 0;
						for (int i = TopIndex; i < index; i++)
						{
							top += MeasureItemSize(i, Width - (ScrollInfo.VScrollVisible ? SystemInformation.VerticalScrollBarWidth : 0)).Height;
						}
						if (y < top || y > top + (int)titleSize.Height)
						{
							index = -1;
						}
					}
				}
			}
			return index;
		}

		/// <summary>
		/// Opens the file when no document exists for it or the existing document has unsaved
		/// changes. Otherwise it activates the document's window, unless an open of that file is
		/// still pending. A file deleted since loading is reported and removed from the list, and
		/// the placeholder replaces it when it was the last item.
		/// </summary>
		protected override void OnItemClicked(int index)
		{
			if (index >= 0 && Items.Count > 0)
			{
				RecentFileItem item = (RecentFileItem)Items[index];
				if (string.IsNullOrEmpty(item.FullPath))
				{
					return;
				}
				IDocument document = ServiceManager.Documents.FindDocument(item.FullPath);
				if (document == null || document.Modified)
				{
					if (!File.Exists(item.FullPath))
					{
						ServiceManager.Messages.ShowError(null, SR.InvalidRecentFile, item.FullPath);
						Items.RemoveAt(index);
						if (Items.Count == 0)
						{
							Items.Add(new RecentFileItem(StorageType.None, StorageType.None, StudioSR.RecentFilesControl_NoRecentProjects, StudioSR.RecentFilesControl_NoRecentProjectsDescription));
						}
					}
					else
					{
						ServiceManager.Wait.Start();
						try
						{
							// Subscribing only on the first pending open keeps a single handler
							// attached, however many opens overlap.
							if (openingFiles.Count == 0)
							{
								ServiceManager.Windows.WindowCreated += OnWindowCreated;
							}
							openingFiles.Add(item.FullPath);
							ServiceManager.UIShell.OpenEditor(item.FullPath, null, Guid.Empty, null, null, null, true);
						}
						catch
						{
							// An open that fails leaves nothing pending.
							openingFiles.Remove(item.FullPath);
							if (openingFiles.Count == 0)
							{
								ServiceManager.Windows.WindowCreated -= OnWindowCreated;
							}
							throw;
						}
						finally
						{
							ServiceManager.Wait.Stop();
						}
					}
				}
				else if (document.Window != null && !openingFiles.Contains(document.Moniker))
				{
					document.Window.Activate();
				}
			}
		}

		/// <summary>
		/// Clears a pending open when a document window for that path appears, and detaches itself
		/// once no opens remain.
		/// </summary>
		private void OnWindowCreated(IWindow window)
		{
			if (window is IDocumentWindow documentWindow && openingFiles.Contains(documentWindow.Document.Moniker))
			{
				openingFiles.Remove(documentWindow.Document.Moniker);
				if (openingFiles.Count == 0)
				{
					ServiceManager.Windows.WindowCreated -= OnWindowCreated;
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Repaints on each move while the left button is held, provided the list has items.
			if (e.Button == MouseButtons.Left && Items.Count > 0)
			{
				Invalidate();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			// A double click that lands off every title opens the currently selected item.
			if (IndexFromPointCustom(e.X, e.Y) == -1)
			{
				OnItemClicked(SelectedIndex);
			}
			base.OnMouseDoubleClick(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Repaints before the base handler runs.
			Invalidate();
			base.OnMouseDown(e);
		}

		/// <summary>
		/// An overridable hook that turns one path into an item; returning null rejects the path.
		/// </summary>
		protected virtual RecentFileItem LoadFileInfo(string fileName)
		{
			return RecentFileItem.Load(snapshotInfoReader, fileName);
		}

		/// <summary>
		/// Returns the upper-line label for a storage type: the Snapshot caption for snapshots and
		/// version control, and Server for databases. Any other type throws. PaintItem returns
		/// before calling this for placeholder rows.
		/// </summary>
		protected virtual string GetTitle(StorageType storageType)
		{
			string result = null;
			switch (storageType)
			{
			case StorageType.Snapshot:
			case StorageType.VersionControl:
				result = StudioSR.StartPageSnapshot;
				break;
			case StorageType.Database:
				result = StudioSR.Server;
				break;
			default:
				throw new NotImplementedException($"{storageType} storage type is not supported yet");
			}
			return result;
		}

		/// <summary>
		/// Picks the icon for a storage type, and throws for the same types that GetTitle rejects.
		/// </summary>
		protected virtual Image GetImage(StorageType storageType)
		{
			Image result = null;
			switch (storageType)
			{
			case StorageType.Database:
				result = databaseImage;
				break;
			case StorageType.Snapshot:
				result = snapshotImage;
				break;
			case StorageType.VersionControl:
				result = versionControlImage;
				break;
			default:
				throw new NotImplementedException($"{storageType} storage type is not supported yet");
			}
			return result;
		}

		/// <summary>
		/// Value text uses the muted colour, and the solid selection part uses the selection start
		/// colour, which matches the top of the gradient.
		/// </summary>
		private void CreateBrushes(ThemeDefaults style)
		{
			// The brushes and pen of an earlier theme are released before they are replaced.
			titleBrush?.Dispose();
			pathBrush?.Dispose();
			labelBrush?.Dispose();
			valueBrush?.Dispose();
			focusPen?.Dispose();
			selectionBrush?.Dispose();
			titleBrush = new SolidBrush(style.TitleColor);
			pathBrush = new SolidBrush(style.PathColor);
			labelBrush = new SolidBrush(style.TextColor);
			valueBrush = new SolidBrush(style.MutedTextColor);
			focusPen = new Pen(style.FocusColor);
			focusPen.DashCap = DashCap.Round;
			focusPen.DashStyle = DashStyle.Dot;
			selectionBrush = new SolidBrush(style.SelectionStartColor);
			// The separator ends take the control's BackColor as it is when the theme is set.
			separatorStartColor = separatorEndColor = BackColor;
		}

		private void DrawCategory(Graphics graphics, Guid categoryId, PointF imageLocation, PointF textLocation)
		{
			CategoryBadge badge = GetCategoryBadge(categoryId);
			if (badge != null)
			{
				graphics.DrawImage(badge.Image, imageLocation);
				graphics.DrawString(badge.Name, Theme.UiBoldFont, valueBrush, textLocation);
			}
		}

		/// <summary>
		/// Fetches the category service on first need, and tries again on later calls while it is
		/// unavailable. An empty id, or an ArgumentException from the lookup, gives no badge and
		/// nothing is cached, so that id is looked up again each time.
		/// </summary>
		private CategoryBadge GetCategoryBadge(Guid categoryId)
		{
			if (categoryBadges.ContainsKey(categoryId))
			{
				return categoryBadges[categoryId];
			}
			if (categoryService == null)
			{
				categoryService = ServiceManager.GetService<ICategoryService>();
				if (categoryService == null)
				{
					return null;
				}
			}
			ICategory category = null;
			try
			{
				category = ((categoryId == Guid.Empty) ? null : categoryService.GetCategory(categoryId));
			}
			catch (ArgumentException)
			{
			}
			CategoryBadge badge = null;
			if (category != null)
			{
				ICategoryImageProvider categoryImageProvider = categoryService.GetCategoryImageProviderByCategory(categoryId);
				badge = new CategoryBadge(categoryId, categoryImageProvider.GetImage(categoryId), "(" + category.Name + ")");
				categoryBadges.Add(categoryId, badge);
			}
			return badge;
		}

		private SizeF MeasureTitle(Graphics graphics, string text, int width)
		{
			return graphics.MeasureString(text, Theme.TitleFont, width, ellipsisFormat);
		}

		/// <summary>
		/// A placeholder row is the title plus the description plus 25 pixels of padding; a normal
		/// row adds the icon height and 10 more. With a 20-pixel title, a 15-pixel description and
		/// 48-pixel icons, that gives 60 and 118.
		/// </summary>
		private Size MeasureItemSize(int index, int width)
		{
			Size result = default(Size);
			RecentFileItem item = (RecentFileItem)Items[index];
			using (Graphics graphics = CreateGraphics())
			{
				SizeF titleSize = MeasureTitle(graphics, item.Name, width);
				SizeF descriptionSize = graphics.MeasureString(item.Description, Theme.PathFont, width, pathFormat);
				if (item.SourceType == StorageType.None && item.TargetType == StorageType.None)
				{
					result.Height = (int)(titleSize.Height + descriptionSize.Height + 10f + 15f);
				}
				else
				{
					result.Height = (int)(titleSize.Height + descriptionSize.Height) + imageHeight + 10 + 10 + 15;
				}
				result.Width = (int)Math.Max(titleSize.Width, descriptionSize.Width) + 10;
			}
			return result;
		}

		/// <summary>
		/// Reloads the items, then keeps the largest requirement found across them. Each
		/// requirement is the larger of the last-modified text plus a scroll thumb width, and the
		/// sum of two label columns, two icon slots, the arrow, four spacings, a 10-pixel margin
		/// and the thumb width. Fill always leaves at least one item, so the loop runs at least
		/// once.
		/// </summary>
		private int CalculateMinimalWidth()
		{
			Fill();
			Graphics graphics = Graphics.FromHwnd(Handle);
			int maxWidth = 0;
			foreach (RecentFileItem item in Items)
			{
				SizeF lastModifiedSize = graphics.MeasureString(StudioSR.LastModified + "  " + item.ModifiedDate, Theme.PathFont, Width);
				minimalSize = new Size(Math.Max((int)(lastModifiedSize.Width + SystemInformation.HorizontalScrollBarThumbWidth), GetLabelWidth(Width, graphics) * 2 + imageWidth * 2 + arrowImage.Width + imageSpacing * 4 + 10 + SystemInformation.HorizontalScrollBarThumbWidth), MinimumSize.Height);
				if (maxWidth < minimalSize.Width)
				{
					maxWidth = minimalSize.Width;
				}
			}
			graphics.Dispose();
			minimalSize = new Size(maxWidth, MinimumSize.Height);
			return minimalSize.Width;
		}

		/// <summary>
		/// Returns the widest source location or schema text across all items. As soon as any of
		/// them needs trimming at the value width, it returns that value width instead. Trimming is
		/// detected by comparing a measure at the value width with one at the full width.
		/// </summary>
		private int GetSourceTextWidth(Graphics graphics, int width, int descriptionWidth)
		{
			int valueWidth = GetValueWidth(width, GetLabelWidth(width, graphics));
			int result = 0;
			foreach (RecentFileItem item in Items)
			{
				float locationWidth = graphics.MeasureString(item.SourceLocation, Theme.UiBoldFont, valueWidth, ellipsisFormat).Width;
				float fullLocationWidth = graphics.MeasureString(item.SourceLocation, Theme.UiBoldFont, width, ellipsisFormat).Width;
				if (locationWidth != fullLocationWidth)
				{
					result = valueWidth;
					break;
				}
				float schemaWidth = graphics.MeasureString(item.SourceSchemaName, Theme.UiBoldFont, valueWidth, ellipsisFormat).Width;
				float fullSchemaWidth = graphics.MeasureString(item.SourceSchemaName, Theme.UiBoldFont, width, ellipsisFormat).Width;
				if (schemaWidth != fullSchemaWidth)
				{
					result = valueWidth;
					break;
				}
				float textWidth = Math.Max(locationWidth, schemaWidth);
				if (result < textWidth)
				{
					result = (int)textWidth;
				}
			}
			return result;
		}

		/// <summary>
		/// Walks the provider's recent paths in the provider's order, skipping missing files, other
		/// extensions and documents that fail to parse. It stops once maxItemsCount items are
		/// loaded. With a limit of 0, the count never equals it after an add, so every valid file
		/// is loaded.
		/// </summary>
		private void LoadRecentFiles()
		{
			foreach (string path in ((IRecentFileProvider)ServiceManager.Documents).RecentFiles)
			{
				if (File.Exists(path) && HasMatchingExtension(path))
				{
					RecentFileItem item = LoadFileInfo(path);
					if (item != null)
					{
						Items.Add(item);
						if (Items.Count == maxItemsCount)
						{
							break;
						}
					}
				}
			}
			if (Items.Count == 0)
			{
				Items.Add(new RecentFileItem(StorageType.None, StorageType.None, StudioSR.RecentFilesControl_NoRecentProjects, StudioSR.RecentFilesControl_NoRecentProjectsDescription));
			}
		}

		private bool HasMatchingExtension(string fileName)
		{
			// The comparison ignores case, so a TypeName of ".abc" matches "x.ABC".
			return Path.GetExtension(fileName).Equals(TypeName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Sizes one label column for the widest of the three captions plus a space, so every label
		/// fits the same column in every row.
		/// </summary>
		private int GetLabelWidth(int width, Graphics graphics)
		{
			float serverWidth = graphics.MeasureString(StudioSR.Server, Theme.UiFont, width).Width;
			float snapshotWidth = graphics.MeasureString(StudioSR.StartPageSnapshot, Theme.UiFont, width).Width;
			float databaseWidth = graphics.MeasureString(StudioSR.Database, Theme.UiFont, width).Width;
			float maxWidth = serverWidth;
			if (snapshotWidth > maxWidth)
			{
				maxWidth = snapshotWidth;
			}
			if (databaseWidth > maxWidth)
			{
				maxWidth = databaseWidth;
			}
			float spaceWidth = graphics.MeasureString(" ", Theme.UiFont, width).Width;
			return (int)maxWidth + (int)spaceWidth;
		}

		/// <summary>
		/// Splits what remains after both icon slots, the arrow, both label columns, four spacings
		/// and a 10-pixel margin evenly between the two sides. For example, width 600, 48-pixel
		/// icons, a 32-pixel arrow, 70-pixel labels and spacing 10 give (600-96-32-140-40-10)/2 =
		/// 141.
		/// </summary>
		private int GetValueWidth(int width, int labelWidth)
		{
			return (width - imageWidth * 2 - arrowImage.Width - labelWidth * 2 - imageSpacing * 4 - 10) / 2;
		}

		/// <summary>
		/// A full reload that also clears any deferred refresh.
		/// </summary>
		public void Fill()
		{
			Reload();
			refreshPending = false;
		}

		/// <summary>
		/// Unlike Fill, this leaves refreshPending unchanged, so a reload triggered by options does
		/// not cancel a deferred refresh.
		/// </summary>
		private void Reload()
		{
			Items.Clear();
			LoadRecentFiles();
		}

		/// <summary>
		/// If the document service already exists, listens for recent-file changes and starts the
		/// refresh timer. Otherwise it waits for ServiceCreated and subscribes then.
		/// </summary>
		private void SubscribeToDocuments()
		{
			if (ServiceManager.IsServiceLoaded(typeof(IDocumentService)))
			{
				((IRecentFileProvider)ServiceManager.Documents).ListChanged += OnRecentFilesChanged;
				refreshTimer = new Timer();
				refreshTimer.Interval = 1000;
				refreshTimer.Tick += OnRefreshTimerTick;
				refreshTimer.Start();
			}
			else
			{
				ServiceManager.ServiceCreated += OnServiceCreated;
			}
		}

		private void OnOptionsChanged(object sender, OptionsChangedEventArgs e)
		{
			// Only a Shell options change in the StudioShell IDE type reloads the list, which
			// picks up a new MRU count.
			if (e.OptionGroupId == "Shell" && ServiceManager.Shell.IdeType == IdeType.StudioShell)
			{
				ReadMaxItemsCount();
				Reload();
			}
		}

		private void ReadMaxItemsCount()
		{
			// The stored option value must be a boxed int for this cast to succeed.
			maxItemsCount = (int)ServiceManager.Options.GetValue("Shell", "MruItemsCount");
		}

		private void OnServiceCreated(Guid serviceId, object service)
		{
			// Detaches after subscribing, so later creation events cannot subscribe a second time.
			if (serviceId == typeof(IDocumentService).GUID)
			{
				SubscribeToDocuments();
				ServiceManager.ServiceCreated -= OnServiceCreated;
			}
		}

		private void OnRecentFilesChanged(object sender, EventArgs e)
		{
			// Reloads at once when the control can take focus. Otherwise it marks the refresh as
			// pending for the timer to apply.
			if (CanFocus)
			{
				Fill();
			}
			else
			{
				refreshPending = true;
			}
		}

		private void OnRefreshTimerTick(object sender, EventArgs e)
		{
			// Ticks do nothing unless a refresh is pending and the control can now take focus.
			if (CanFocus && refreshPending)
			{
				Fill();
			}
		}
	}
}
