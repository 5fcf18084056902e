using System.Collections.Generic;
using System.Data;

namespace Branelix.Pelvono.GUI.Dialogs
{
    /// <summary>
    /// Picks the criteria to import from an export file. LoadedCriteria holds the file's
    /// criteria; the indices point into its rows.
    /// </summary>
    public class ImportCriteriaForm : ImportFileForm
    {
        public ImportCriteriaForm(string[] existingNames)
            : base("Импорт критериев", "Criterion", new[] {"CRITNAME", "EvType", "cComment", "Filter", "Formula", "MESSAGE", "PRIORITY", "MERGETIME",
                "INITIATOR", "Category", "COMPARINGFIELDS", "ReportParams", "RepNotify", "RepRequest", "RepReport"}, 0, existingNames)
        {
        }

        public DataTable LoadedCriteria => Loaded;
        public List<int> CriteriaIndicesToImport => IndicesToImport;
        public List<int> ExistingCriteriaIdices => ExistingIndices;
    }
}
