using System.Collections.Generic;
using System.Data;

namespace Branelix.Pelvono.GUI.Dialogs
{
    /// <summary>
    /// Picks the metrics to import from an export file. LoadedMetrics holds the file's metrics;
    /// the indices point into its rows.
    /// </summary>
    public class ImportMetricsForm : ImportFileForm
    {
        public ImportMetricsForm(string[] existingNames)
            : base("Импорт метрик", "Metric", new[] {"TableID", "MetricName", "cComment", "EvType", "Filter", "Formula", "Format", "RESULTTYPE", "Category"}, 1, existingNames)
        {
        }

        public DataTable LoadedMetrics => Loaded;
        public List<int> MetricIndicesToImport => IndicesToImport;
        public List<int> ExistingMetricsIdices => ExistingIndices;
    }
}
