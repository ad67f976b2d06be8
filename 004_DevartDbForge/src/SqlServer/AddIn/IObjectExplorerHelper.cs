/*
 * Declares access to the selected explorer node and the Object Explorer TreeView.
 */
using System.Windows.Forms;

namespace Devart.DbForge.SqlServer.AddIn{
    public interface IObjectExplorerHelper{
        IDbExplorerNode GetSelectedNode();
        TreeView GetObjectExplorerTree();
    }
}
