using System.Windows.Forms;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Objects;

namespace Branelix.Pelvono.GUI.SystemStateTree
{
    /// <summary>
    ///  Defines System State Tree nodes types 
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// Only the client group node kind is listed here.
        /// </summary>
        ClientGroup
    }
}
