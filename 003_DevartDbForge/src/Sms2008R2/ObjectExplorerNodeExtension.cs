/*
 * A property bag implementing INodeExtension. It holds a node URN, an image, a tooltip and an
 * image id, and has no behaviour of its own.
 */
using Devart.DbForge.SqlComplete.AddIn;
using Devart.DbForge.SqlServer.AddIn;
using Devart.DbForge.Vs;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using System.Drawing;

namespace Devart.DbForge.Sms2008R2
{
    class ObjectExplorerNodeExtension : INodeExtension
    {
        #region INodeExtension Members

        public string Urn { get; set; }
        public Image Image { get; set; }
        public string Tooltip { get; set; }
        public string ImageId { get; set; }

        #endregion
    }
}
