/*
 * Base for tabular data sources: it accepts only TableParams, whose table description supplies the
 * column list, and leaves row count and cell access to subclasses.
 */
using System;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Tools.Components.TableControl;

namespace Branelix.Pelvono.GUI.SystemStateTree.Data
{
	public abstract class BaseTableData : BaseUpdatableData
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

		public Column[] Columns => ((TableParams)MBaseParams).TableDescription.DataColumns;
		public int ColCount => Columns.Length;

        public override void SetParams(BaseParams Params)
		{
			base.SetParams(Params);
			// The type is checked only after base.SetParams has run, and that call has already
			// started the refresh thread when this throws.
			if(!(Params is TableParams))
            {
                ArgumentException e = new ArgumentException("Попытка передать в BaseTableData.SetParams() аргумент, не являющийся TableParams.");
                Log.Error(e);
                throw e;
            }
		}

		public abstract object this[int row, int col] { get; }
		public abstract int RowCount { get; }
	}
}
