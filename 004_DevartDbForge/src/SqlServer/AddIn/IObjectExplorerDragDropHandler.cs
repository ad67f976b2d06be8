namespace Devart.DbForge.SqlServer.AddIn{
    /// <summary>
    /// Lets explorer nodes be dragged out with their connection details.
    /// </summary>
    public interface IObjectExplorerDragDropHandler{
    }
}
