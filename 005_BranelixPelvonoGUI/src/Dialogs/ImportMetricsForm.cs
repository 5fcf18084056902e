using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Dialogs
{
    /// <summary>
    /// Picks the metrics to import from an export file. LoadedMetrics holds the file's metrics;
    /// the indices point into its rows.
    /// </summary>
    public class ImportMetricsForm : Form
    {
        public ImportMetricsForm(string[] existingNames)
        {
            ExistingNames = existingNames;
            Text = "Импорт метрик";
            StartPosition = FormStartPosition.CenterParent;
        }

        public string[] ExistingNames { get; private set; }
        public DataTable LoadedMetrics { get; } = new DataTable();
        public List<int> MetricIndicesToImport { get; } = new List<int>();
        public List<int> ExistingMetricsIdices { get; } = new List<int>();
    }
}
