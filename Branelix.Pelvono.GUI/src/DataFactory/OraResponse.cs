/*
 * Wraps a DataSet as a DbResponse by storing it in the inherited Ds member.
 */
using System.Data;
using Branelix.Zalsazo.GUI.Data;

namespace Branelix.Pelvono.GUI.DataFactory
{
    public class OraResponse : DbResponse
    {
	    public OraResponse(DataSet ds)
	    {
		    Ds = ds;
	    }
    }
}
