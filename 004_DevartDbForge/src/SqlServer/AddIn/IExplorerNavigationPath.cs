/*
 * Declares one step of a navigation path: a value and type, a regex flag, a single NextPath, and
 * indexed child paths that can be counted, read, replaced, added and removed.
 */
namespace Devart.DbForge.SqlServer.AddIn{
    public interface IExplorerNavigationPath{
        int GetPathesCount();
        IExplorerNavigationPath GetNextPath(int index);
        void SetNextPath(int index, IExplorerNavigationPath nextPath);
        void AddNextPath(IExplorerNavigationPath nextPath);
        void RemoveNextPath(int index);

        object PathValue { get; set; }
        string PathType { get; set; }
        IExplorerNavigationPath NextPath { get; set; }

        bool IsRegexp { get; set; }
    }
}
