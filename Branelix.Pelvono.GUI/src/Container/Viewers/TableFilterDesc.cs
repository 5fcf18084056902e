/*
 * Stores a comparison operator and value, turning them into a Syncfusion grouping FilterCondition
 * when asked.
 */
using Syncfusion.Grouping;

namespace Branelix.Pelvono.GUI.Container.Viewers
{
	public class TableFilterDesc
	{
		public FilterCompareOperator Operation;
		public object Value;
		public TableFilterDesc(FilterCompareOperator oper, object val)
		{
			Operation = oper;
			Value = val;
		}
		/// <summary>
		/// Builds a new condition on every call, reading the fields as they currently stand.
		/// </summary>
		public FilterCondition GetFilterCond()
		{
			return new FilterCondition(Operation, Value);
		}
	}

}
