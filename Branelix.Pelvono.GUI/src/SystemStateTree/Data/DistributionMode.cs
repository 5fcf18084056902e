/*
 * Declares the DistributionMode enum.
 */
using System;
using System.Xml.XPath;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Container;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Tools.Components.TableControl;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.SystemStateTree.Data
{
    /// <summary>
    /// Two modes, Single and Pair. Single is 0 and is the default value.
    /// </summary>
    public enum DistributionMode
    {
        Single,
        Pair
    }
}
