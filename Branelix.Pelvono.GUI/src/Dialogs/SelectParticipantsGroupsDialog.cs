/*
 * Lets the user filter a participants view in the database, select rows, and write the chosen
 * group IDs back into the settings object passed to the constructor. In single-select mode it also
 * writes one participant ID. RefreshButtonClick passes the four text boxes to FillTable, which
 * builds a query, sends it through GlobalSettings.Sdbc and binds the returned table to the grid.
 * OkButtonClick then reads the CLGROUPID and RESTID values from the selected rows. The settings'
 * IsRestsFinal flag decides whether several rows may be selected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.Dialogs
{
  public partial class SelectParticipantsGroupsDialog : Form
  {
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private SystemStateTree.CurrentSettings _currentSettings;
    private bool _isRestFinalTable;

    public SelectParticipantsGroupsDialog(SystemStateTree.CurrentSettings currentSettings)
    {
      // With no settings, the form's controls are never built and its result is preset to Cancel.
      if (currentSettings == null) {
        DialogResult = DialogResult.Cancel;
      }
      else {
        _isRestFinalTable = currentSettings.IsRestsFinal;
        _currentSettings = currentSettings;

        InitializeComponent();

        // Set after InitializeComponent because the grid does not exist before it. When
        // IsRestsFinal is false, only one row can be chosen.
        participantsDataGridView.MultiSelect = _isRestFinalTable;
      } 
    }

    void RefreshButtonClick(object sender, EventArgs e)
    {
      FillTable(participantClientCodeTextBox.Text, participantDetailsTextBox.Text, participantFirmNameTextBox.Text, participantFirmIDTextBox.Text);
    }

    void CanselButtonClick(object sender, EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
      Close();
    }

    void OkButtonClick(object sender, EventArgs e)
    {
      var columns = participantsDataGridView.Columns;
      var rows = participantsDataGridView.SelectedRows;

      var groupNumberList = new List<string>();
      var participantsNumberList = new List<string>();
      // With no rows selected, the settings are left as they were, yet the dialog still closes
      // with OK.
      if (rows.Count > 0) {
        try {
          int groupIndex = -1;
          // Columns are found by header text, and the loop keeps the last match, so the column
          // order of the bound table does not matter.
          for (int i = 0; i < columns.Count; i++) {
            if (columns[i].HeaderText == "CLGROUPID") {
              groupIndex = i;
            }
          }
          if (groupIndex == -1) {
            throw new Exception("Не найден столбец CLGROUPID");
          }

          int participantsIndex = -1;
          for (int i = 0; i < columns.Count; i++) {
            if (columns[i].HeaderText == "RESTID") {
              participantsIndex = i;
            }
          }
          if (participantsIndex == -1) {
            throw new Exception("Не найден столбец RESTID");
          }

          foreach (DataGridViewRow row in rows) {
            groupNumberList.Add(row.Cells[groupIndex].Value.ToString());
            participantsNumberList.Add((row.Cells[participantsIndex].Value.ToString()));
          }

          // Keeps first-seen order, so groups 5, 3, 5 become 5, 3.
          var groupNumberListWithoutCopy = new List<string>();
          foreach (string s in groupNumberList) {
            if (!groupNumberListWithoutCopy.Contains(s)) {
              groupNumberListWithoutCopy.Add(s);
            }
          }

          _currentSettings.CurrentParticipantsGroups = groupNumberListWithoutCopy.ToArray();

          // Runs only in single-select mode and takes the RESTID of the first selected row.
          if (!_isRestFinalTable && participantsNumberList.Count > 0) {
            _currentSettings.CurrentParticipant = participantsNumberList[0];
          }
        }
        catch (Exception ex) {
          MessageBox.Show(@"Ошибка при сохранении группы пользователей. Обратитесь к разработчикам. " + ex.Message,
                      "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
          // Rethrown after the message, so DialogResult is never set to OK and the exception
          // leaves the handler.
          throw;
        }
      }

      DialogResult = DialogResult.OK;
      Close();
    }

    private static string EscapeSqlLiteral(string value)
    {
      // Doubles each single quote, so a value such as O'Brien becomes O''Brien inside the quoted
      // literal. A null value is passed back unchanged.
      return value == null ? value : value.Replace("'", "''");
    }

    private void FillTable(string clientCode, string userDetails, string firmName, string firmId)
    {
      string query = @"select distinct CLGROUPID, FIRMID, CLIENTCODE, USERDETAILS, FIRMNAME, FIRMINN, RESTID from FRC_USERGROUPS_VIEW";

      var conditions = new List<string>();
      if (clientCode != "") {
        conditions.Add(@"COALESCE(CLIENTCODE,'') like '%" + EscapeSqlLiteral(clientCode) + "%' ");
      }
      if (userDetails != "") {
        conditions.Add(@"COALESCE(USERDETAILS,'') like '%" + EscapeSqlLiteral(userDetails) + "%' ");
      }
      if (firmName != "") {
        conditions.Add(@"COALESCE(FIRMNAME,'') like '%" + EscapeSqlLiteral(firmName) + "%' ");
      }
      if (firmId != "") {
        conditions.Add(@"COALESCE(FIRMID,'') like '%" + EscapeSqlLiteral(firmId) + "%' ");
      }

      // Filters are joined with and, so every non-empty box must match. For client code AB and
      // firm ID 7, the query gains " where COALESCE(CLIENTCODE,'') like '%AB%'  and
      // COALESCE(FIRMID,'') like '%7%' ". With all boxes empty, no where clause is added and every
      // row of the view is returned.
      string where = String.Join(" and ", conditions.ToArray());
      if (where != "") {
        where = @" where " + where;
        query += where;
      }

      string[] neededCol = { "CLGROUPID", "FIRMID", "CLIENTCODE", "USERDETAILS", "FIRMNAME", "FIRMINN", "RESTID" };
      var neededColType = new[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) }; // Не забудте сохранить типы колонок для правильного отображения данных

      var queryTable = new SqlBranch(query, neededCol, neededColType);
      var query2Send = new XmlRequest(new[] { queryTable },
                                      GlobalSettings.UniversalFormId, String.Format("{0}", GlobalSettings.UserId));

      Log.Info("SQL GROUPS = " + queryTable);

      try {
        DataTable dt = GlobalSettings.Sdbc.SendRequest(query2Send).Table;
          participantsDataGridView.DataSource = dt;
          participantsDataGridView.Refresh();

          rowsCountLabel.Text = @"Записей: " + dt.Rows.Count;
      }
      catch (Exception ex) {
        MessageBox.Show(@"Ошбика при запросе к базе данных. Обратитесь к разработчикам. " + ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
  }
}
