using System.Collections.Generic;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Reports;

namespace Branelix.Pelvono.GUI.Dialogs.Editors
{
    /// <summary>
    /// Word report parameters of a criterion: a template per report kind and the raw text of
    /// the report parameters. Closing hides it, so the criterion editor reads it back later.
    /// </summary>
    public class ReportModify : Form
    {
        private readonly Dictionary<ReportKind, string> _reportNames = new Dictionary<ReportKind, string>();
        private string _paramData = "";

        public ReportModify()
        {
            Text = "Параметры отчета";
            FormClosing += (s, e) =>
            {
                if (e.CloseReason != CloseReason.UserClosing) return;
                e.Cancel = true;
                Hide();
            };
        }

        public void SetReportName(ReportKind kind, string name)
        {
            _reportNames[kind] = name;
        }

        public string GetReportName(ReportKind kind)
        {
            string name;
            return _reportNames.TryGetValue(kind, out name) ? name : "";
        }

        public void SetParamData(string rawText)
        {
            _paramData = rawText ?? "";
        }

        /// <summary>
        /// An empty parameter list is the empty string literal of the formula language.
        /// </summary>
        public string GetReportParams()
        {
            return _paramData == "" ? "\"\"" : _paramData;
        }

        public void SetCriteriaName(string critName)
        {
            Text = "Параметры отчета для критерия \"" + critName + "\"";
        }

        /// <summary>
        /// Shows the form again from any thread.
        /// </summary>
        public void SafeShow(string critName)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => SafeShow(critName)));
                return;
            }
            SetCriteriaName(critName);
            Show();
            Activate();
        }
    }
}
