/*
 * Loads the add-in's menu bitmaps by name from manifest resources of its own assembly; each
 * property read creates a new Bitmap from the resource stream.
 */
using System.Drawing;

namespace Devart.DbForge.DataGeneration.SqlServer.AddIn
{
    /// <summary>
    /// The add-in's menu bitmaps, embedded beside this file.
    /// </summary>
    internal static class Resource
    {
        internal static Bitmap AddInApp
        {
            get { return Load("AddInApp.png"); }
        }

        internal static Bitmap AddInNewDG
        {
            get { return Load("AddInNewDG.png"); }
        }

        static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resource).Assembly.GetManifestResourceStream(name));
        }
    }
}
