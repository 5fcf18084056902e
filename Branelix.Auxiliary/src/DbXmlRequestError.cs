/*
 * CError subtype for XML request failures. Both constructors pass straight to the matching CError
 * constructors and add no state.
 */
using Branelix.Zalsazo.LogicalRepresentation;

namespace Branelix.Auxiliary
{
    public class DbXmlRequestError : CError
    {
        public DbXmlRequestError(string message)
            : base(message)
        {
        }

        public DbXmlRequestError(string message, MessageType type)
            : base(message, type)
        {
        }
    }

}
