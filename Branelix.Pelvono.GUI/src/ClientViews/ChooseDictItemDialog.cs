/*
 * Modal picker that lists dictionary items in a read-only, single-row grid and reports the chosen
 * item's code. The presenter must be set before SetDictionary, which takes the grid's rows from
 * it. A double-click on any cell sets OK and closes the dialog, and SelectedDictCode then reads
 * the Code column of the selected row.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Pelvono.GUI.ClientPresenters;

namespace Branelix.Pelvono.GUI.ClientViews
{
	public partial class ChooseDictItemDialog : Form, Zalsazo.ClientLogic.IChooseDictItemDialog
	{
		IChooseDictItemPresenter _pres;

		public ChooseDictItemDialog()
		{
			InitializeComponent();
			dgDictionary.CellMouseDoubleClick += DgDictionary_CellMouseDoubleClick;
		}

		public void SetPresenter(IChooseDictItemPresenter pres)
		{
			_pres = pres;
		}

		public object GetObject()
		{
			return this;
		}

		public bool ShowModal()
		{
			// Any result other than Cancel counts as a choice, and closing the window with its
			// close box gives Cancel.
			return ShowDialog( ViewFactory.DialogOwner ) != DialogResult.Cancel;
		}

		public string SelectedDictCode
		{
			get
			{
				return dgDictionary.SelectedRows[0].Cells["Code"].Value.ToString();
			}
		}

		public void SetDictionary( IList< DictionaryItem > dictionary, string dictName )
		{
			IList< DictionaryItem > list = _pres.GetDictionary();
			dgDictionary.DataSource = list;
			dgDictionary.Refresh();
			lblDictName.Text = "Словарь: " + dictName + " (" + dictionary.Count + " записей)";
		}

		void DgDictionary_CellMouseDoubleClick( object sender, DataGridViewCellMouseEventArgs e )
		{
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
