/*
 * Declares managing node extensions keyed by URN, each with an image and tooltip. It offers add,
 * remove, lookup by URN, clear, and a BeginUpdate/EndUpdate pair.
 */
namespace Devart.DbForge.SqlServer.AddIn{
    public interface IObjectExplorerNodeExtensionManager{
        void BeginUpdate();
        void EndUpdate();
        void AddExtension(INodeExtension extension);
        void RemoveExtension(INodeExtension extension);
        INodeExtension FindExtension(string urn);
        void Clear();
    }

    public interface INodeExtension{
        string Urn { get; set; }
        System.Drawing.Image Image { get; set; }
        string Tooltip { get; set; }
    }
}
