/*
 * Modal form that collects the parameters of a client-group calculation task: name, board,
 * security, start and end moment, two window widths, a threshold and a step granularity. Its
 * properties read and write the controls directly, so the numeric getters parse the text on every
 * call and throw when it is not a number. The two "..." buttons hand off to the presenter, which
 * must be set through SetPresenter first. ShowModal returns true only when the dialog ends with
 * OK, which the Add button sets.
 */
using System;
using System.Globalization;
using Branelix.Zalsazo.ClientLogic;
using Branelix.Pelvono.GUI.ClientPresenters;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.ClientViews
{
	public partial class CreateClientGroupTaskView : Form, ICreateClientGroupTaskView
	{
		ICreateClientGroupTaskPresenter _pres;

		public CreateClientGroupTaskView()
		{
			InitializeComponent();
			cmbTimeStep.Items.Add( "День" );
			cmbTimeStep.Items.Add( "Час" );
			cmbTimeStep.Items.Add( "Минута" );
			cmbTimeStep.Items.Add( "Секунда" );
			cmbTimeStep.Items.Add( "Микросекунда" );
			SetDefault();
		}

		public void SetPresenter(ICreateClientGroupTaskPresenter pres)
		{
			_pres = pres;
		}

		private void SetDefault()
		{
			txtSecurity.Text = "SBER";
			txtBoard.Text = "TQBR";
			txtTimeRange.Text = "50000";
			txtShiftTimeRange.Text = "25000";
			txtThreshold.Text = "100000";
			txtName.Text = "Новое задание";

			// Index 4 is the fifth and last item added in the constructor.
			cmbTimeStep.SelectedIndex = 4;
			cmbTimeStep.SelectedItem = cmbTimeStep.Items[4];
		}

		public string TaskName
		{
			get
			{
				return txtName.Text;
			}
			set
			{
				txtName.Text = value;
			}
		}

		public string Security
		{
			get
			{
				return txtSecurity.Text;
			}
			set 
			{
				txtSecurity.Text = value;
			}
		}

		public string SecBoard
		{
			get
			{
				return txtBoard.Text;
			}
			set
			{
				txtBoard.Text = value;
			}
		}

		public DateTime Start
		{
			get
			{
				// The date comes from one picker and the time of day from the other. For example,
				// a date picker holding any time plus a time picker at 14:30:00 gives that date at
				// 14:30:00.
				return dtpFromDate.Value.Date + dtpFromTime.Value.TimeOfDay;
			}
			set
			{
				dtpFromDate.Value = value.Date;
				// The time picker takes the whole value, but its format shows only the time part,
				// which is all the getter uses.
				dtpFromTime.Value = value;
			}
		}

		public DateTime End
		{
			get
			{
				return dtpToDate.Value.Date + dtpToTime.Value.TimeOfDay;
			}
			set
			{
				dtpToDate.Value = value.Date;
				dtpToTime.Value = value;
			}
		}

		public int TimeRange
		{
			get
			{
				return Int32.Parse( txtTimeRange.Text );
			}
			set
			{
				txtTimeRange.Text = value.ToString( CultureInfo.InvariantCulture );
			}
		}

		public int ShiftTimeRange
		{
			get
			{
				return Int32.Parse( txtShiftTimeRange.Text );
			}
			set
			{
				txtShiftTimeRange.Text = value.ToString( CultureInfo.InvariantCulture );
			}
		}

		public string TimeStep
		{
			get
			{
				// This throws if nothing is selected, but the constructor's defaults leave item 4
				// selected.
				return cmbTimeStep.SelectedItem.ToString();
			}
			set
			{
				// A value that is not one of the five items is ignored and leaves the current
				// selection.
				int index = cmbTimeStep.Items.IndexOf( value );
				if ( index >= 0 )
					cmbTimeStep.SelectedIndex = index;
			}
		}

		public float Threshold
		{
			get
			{
				// Parsed with the current culture, as the user types it and as the setter writes it.
				return Single.Parse( txtThreshold.Text );
			}
			set
			{
				txtThreshold.Text = value.ToString();
			}
		}

		public object GetObject()
		{
			return this;
		}

		public bool ShowModal()
		{
			return ShowDialog( ViewFactory.DialogOwner ) == DialogResult.OK;
		}

		private void btnChooseBoard_Click( object sender, EventArgs e )
		{
			_pres.ChooseBoard();
		}

		private void btnChooseSecurity_Click( object sender, EventArgs e )
		{
			_pres.ChooseSecurity();
		}
	}
}
