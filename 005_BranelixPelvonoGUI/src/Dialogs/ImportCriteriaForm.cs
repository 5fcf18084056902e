using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Dialogs
{
    /// <summary>
    /// Picks the criteria to import from an export file. LoadedCriteria holds the file's
    /// criteria; the indices point into its rows.
    /// </summary>
    public class ImportCriteriaForm : Form
    {
        public ImportCriteriaForm(string[] existingNames)
        {
            ExistingNames = existingNames;
            Text = "Импорт критериев";
            StartPosition = FormStartPosition.CenterParent;
        }

        public string[] ExistingNames { get; private set; }
        public DataTable LoadedCriteria { get; } = new DataTable();
        public List<int> CriteriaIndicesToImport { get; } = new List<int>();
        public List<int> ExistingCriteriaIdices { get; } = new List<int>();
    }
}
