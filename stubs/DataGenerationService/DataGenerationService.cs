// Stand-in for the out-of-process data generation service: a plain class, activated through COM,
// that records each request and shows it in a window of its own.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Devart.DbForge.Wcf
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class DataGenerationService : IDbForgeService, IDataGenerationFeature
    {
        static readonly List<string> requests = new List<string>();
        static ListBox shown;

        /// <summary>
        /// Every request received, as "database on connection string".
        /// </summary>
        public static IList<string> Requests
        {
            get { return requests; }
        }

        public void GenerateData(string connectionString, string databaseName)
        {
            string request = databaseName + " on " + connectionString;
            requests.Add(request);
            if (shown == null || shown.IsDisposed)
            {
                Form window = new Form { Text = "Data Generation", Width = 600, Height = 200 };
                shown = new ListBox { Dock = DockStyle.Fill };
                window.Controls.Add(shown);
                window.Show();
            }
            shown.Items.Add("New data generation: " + request);
        }
    }
}
