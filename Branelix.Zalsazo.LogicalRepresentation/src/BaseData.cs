/*
 * Abstract base that keeps the BaseParams passed to SetParams for subclasses to read.
 */
using Branelix.Zalsazo.LogicalRepresentation.Parameters;

namespace Branelix.Zalsazo.LogicalRepresentation
{
	public abstract class BaseData
	{
		protected BaseParams MBaseParams;

		public virtual void SetParams(BaseParams Params)
		{
			MBaseParams = Params;
		}
	}
}
