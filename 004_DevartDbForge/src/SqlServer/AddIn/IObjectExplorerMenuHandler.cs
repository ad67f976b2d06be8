/*
 * Declares extension of explorer context menus. A NodeType chooses the kind of node a top-level
 * item is attached to. Items are built either from a command object or from text, image and click
 * handler. Submenus and separators hang off a returned IDbExplorerMenuItem, and Start is declared
 * apart from the adding methods.
 */
using System;
using System.Drawing;

namespace Devart.DbForge.SqlServer.AddIn{
    public enum NodeType{
        None = 0,
        Database = 1,
        Index = 2,
        ProgrammabilityFolder = 3,
        StoredProceduresFolder = 4,
        StoredProcedure = 5,
        Connection = 6
    }

    public interface IObjectExplorerMenuHandler{

        IDbExplorerMenuItem AddMenuItem(object command, NodeType nodeType);
        IDbExplorerMenuItem AddMenuItem(string text, Image image, NodeType nodeType, EventHandler invoke);

        IDbExplorerMenuItem AddSubMenuItem(IDbExplorerMenuItem parent, object command);
        IDbExplorerMenuItem AddSubMenuItem(IDbExplorerMenuItem parent, string text, Image image, EventHandler invoke);
        void AddSeparator(IDbExplorerMenuItem parent);

        void Start();
    }

    public interface IDbExplorerMenuItem{
        string Name { get; }
    }
}
