/*
 * Parameter holding one string Data. CopyTo copies Tag and Data only when the target is a
 * ScalarParams or subclass; any other target is left unchanged.
 */
namespace Branelix.Zalsazo.LogicalRepresentation.Parameters
{
	public class ScalarParams : BaseParams
    {
		public string Data;

		public ScalarParams()
        {
		}

		public ScalarParams(string inData)
        {
			Data = inData;

		}

		public override void CopyTo(BaseParams copy)
        {
			if (copy is ScalarParams || copy.GetType().IsSubclassOf(GetType()))
            {
				base.CopyTo(copy);
				((ScalarParams)copy).Data = Data;
			}
		}
	}
}
