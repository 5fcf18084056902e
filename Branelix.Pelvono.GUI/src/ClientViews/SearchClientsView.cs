/*
 * Shows a dialog that searches clients through a presenter and adds the selected ones to a group.
 * The Search button passes the firm and client box text to the presenter's DoSearch and binds the
 * returned list to the grid. Add builds Client objects from the selected rows, hands them to the
 * presenter's AddClients, then searches again to refresh the grid. SetPresenter must be called
 * before either button is used, because both go through the stored presenter.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Pelvono.GUI.ClientPresenters;

namespace Branelix.Pelvono.GUI.ClientViews
{
    public class SearchClientsView : System.Windows.Forms.Form, Zalsazo.ClientLogic.ISearchClientsView
    {
        private TextBox txtClientCode;
        private TextBox txtFirmId;
        private Label label1;
        private Label label2;
        private Button btnSearch;
        private GroupBox groupBox1;
        private DataGridView dgSearchResult;
        private Button btnClose;
        private Button btnAdd;
        private System.ComponentModel.IContainer components = null;

        public SearchClientsView()
        {
            InitializeComponent();
        }

        #region ISearchClientsView members
        #region ClientLogic.IView members

        public void SetPresenter(ISearchClientPresenter presenter)
        {
            _pres = presenter;
        }

        public object GetObject()
        {
            return this;
        }

        #endregion
        #endregion ISearchClientsView members

        #region Implementation

        private ISearchClientPresenter _pres;

        /// <summary>
        /// Shows the dialog without an owner and discards its result.
        /// </summary>
        public void ShowModal()
        {
            ShowDialog();
        }

        #endregion Implementation

        private void btnSearch_Click(object sender, System.EventArgs e)
        {
            Search();
        }

        private void Search()
        {
            IList<Client> result = _pres.DoSearch(txtFirmId.Text, txtClientCode.Text);
            // Binding the list lets the grid create its columns from the Client properties, which
            // gives the FirmId and ClientCode cells that btnAdd_Click reads.
            dgSearchResult.DataSource = result;
            dgSearchResult.Refresh();
            
        }

        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            List<Client> clients = new List<Client>();

            // With no selected rows, nothing is sent to the presenter and the grid is not
            // refreshed.
            if (dgSearchResult.SelectedRows.Count <= 0)
                return;

            foreach (DataGridViewRow row in dgSearchResult.SelectedRows)
                clients.Add(new Client(row.Cells["FirmId"].Value.ToString(), row.Cells["ClientCode"].Value.ToString()));

            _pres.AddClients(clients);

            // Runs the same search again with the current box text, so the grid shows what the
            // presenter returns after the add.
            Search();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            txtClientCode = new System.Windows.Forms.TextBox();
            txtFirmId = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            btnSearch = new System.Windows.Forms.Button();
            groupBox1 = new System.Windows.Forms.GroupBox();
            dgSearchResult = new System.Windows.Forms.DataGridView();
            btnClose = new System.Windows.Forms.Button();
            btnAdd = new System.Windows.Forms.Button();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(dgSearchResult)).BeginInit();
            SuspendLayout();
            // 
            // txtClientCode
            // 
            txtClientCode.Location = new System.Drawing.Point(73, 22);
            txtClientCode.Name = "txtClientCode";
            txtClientCode.Size = new System.Drawing.Size(100, 20);
            txtClientCode.TabIndex = 0;
            // 
            // txtFirmId
            // 
            txtFirmId.Location = new System.Drawing.Point(240, 22);
            txtFirmId.Name = "txtFirmId";
            txtFirmId.Size = new System.Drawing.Size(100, 20);
            txtFirmId.TabIndex = 1;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(6, 25);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(61, 13);
            label1.TabIndex = 2;
            label1.Text = "ClientCode:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(196, 25);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(38, 13);
            label2.TabIndex = 3;
            label2.Text = "FirmId:";
            // 
            // btnSearch
            // 
            btnSearch.Location = new System.Drawing.Point(370, 20);
            btnSearch.Name = "btnSearch";
            btnSearch.Size = new System.Drawing.Size(75, 23);
            btnSearch.TabIndex = 4;
            btnSearch.Text = "Поиск";
            btnSearch.UseVisualStyleBackColor = true;
            btnSearch.Click += new System.EventHandler(btnSearch_Click);
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(txtClientCode);
            groupBox1.Controls.Add(btnSearch);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(txtFirmId);
            groupBox1.Controls.Add(label2);
            groupBox1.Location = new System.Drawing.Point(12, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(463, 56);
            groupBox1.TabIndex = 5;
            groupBox1.TabStop = false;
            groupBox1.Text = "Поиск по шаблону";
            // 
            // dgSearchResult
            // 
            dgSearchResult.AllowUserToAddRows = false;
            dgSearchResult.AllowUserToDeleteRows = false;
            dgSearchResult.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgSearchResult.Location = new System.Drawing.Point(12, 74);
            dgSearchResult.Name = "dgSearchResult";
            dgSearchResult.ReadOnly = true;
            dgSearchResult.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            dgSearchResult.Size = new System.Drawing.Size(463, 275);
            dgSearchResult.TabIndex = 6;
            // 
            // btnClose
            // 
            btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnClose.Location = new System.Drawing.Point(382, 355);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(75, 23);
            btnClose.TabIndex = 7;
            btnClose.Text = "Закрыть";
            btnClose.UseVisualStyleBackColor = true;
            // 
            // btnAdd
            // 
            btnAdd.Location = new System.Drawing.Point(252, 355);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new System.Drawing.Size(117, 23);
            btnAdd.TabIndex = 9;
            btnAdd.Text = "Добавить в группу";
            btnAdd.UseVisualStyleBackColor = true;
            btnAdd.Click += new System.EventHandler(btnAdd_Click);
            // 
            // SearchClientsView
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(489, 386);
            Controls.Add(btnAdd);
            Controls.Add(btnClose);
            Controls.Add(dgSearchResult);
            Controls.Add(groupBox1);
            Name = "SearchClientsView";
            Text = "Добавить клиентов в группу";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(dgSearchResult)).EndInit();
            ResumeLayout(false);

        }
        #endregion
    }
}
