/*
 * Empty class: a parameterless constructor and no fields, properties or methods.
 */
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Objects;
using log4net;

namespace Branelix.Pelvono.GUI.Reports
{
  public class ReportMetricValues
  {
    public ReportMetricValues()
    {
    }
  }
}
