// Stand-in for the maker's string resources (Devart.DbForge): the strings the application reads.
namespace Devart.DbForge
{
    public static class StudioSR
    {
        public static string NewSqlEditorCmdText2 { get { return "&New SQL"; } }
        public static string NewSqlEditorCmdToolTip { get { return "Create a new SQL document"; } }
        public static string Standard { get { return "Standard"; } }
        public static string DatabaseBar_DisplayName { get { return "&Database"; } }
        public static string Points { get { return "..."; } }
        public static string WorkspaceControl_NewConnection { get { return "New Connection..."; } }
        public static string WorkspaceControl_NewSqlDocument { get { return "New SQL"; } }
        public static string StartPageShowStartPage { get { return "Show Start Page"; } }
        public static string StartPageLoadLastProject { get { return "Load last project"; } }
        public static string StartPageCreateSql { get { return "Create new SQL document"; } }
        public static string StartPageShowEmpty { get { return "Show empty environment"; } }
        public static string LastModified { get { return "Last modified:"; } }
        public static string RecentFilesControl_NoRecentFiles { get { return "No recent files"; } }
        public static string RecentFilesControl_NoRecentFilesDescription { get { return "Files you open will appear here."; } }
        public static string RecentFilesControl_NoRecentProjects { get { return "No recent projects"; } }
        public static string RecentFilesControl_NoRecentProjectsDescription { get { return "Projects you open will appear here."; } }
        public static string LatestRevision { get { return "latest revision"; } }
        public static string LocalCopy { get { return "local copy"; } }
        public static string SpecifiedRevision { get { return "revision {0}"; } }
        public static string StartPageRevision { get { return "Revision:"; } }
        public static string Database { get { return "Database:"; } }
        public static string StartPageSnapshot { get { return "Snapshot:"; } }
        public static string Server { get { return "Server:"; } }
    }

    public static class SR
    {
        public static string InvalidRecentFile { get { return "The file '{0}' no longer exists and is removed from the recent list."; } }
        public static string MultipleSchemas { get { return "Multiple schemas"; } }
    }

    public static class StudioRes
    {
        public static string WorkspaceControl_lbStart_Text { get { return "At startup:"; } }
    }

    public static class ErrorsRes
    {
        public static string FeatureNotSupported { get { return "This feature is not supported in this edition."; } }
    }

    public static class GlossaryRes
    {
        public static string Schema { get { return "Schema"; } }
    }
}
