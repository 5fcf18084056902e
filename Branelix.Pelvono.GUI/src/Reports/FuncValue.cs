/*
 * Report function that looks up its stored variable name in the supplied table and returns the
 * matching value, or an empty string when the name is absent.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Objects;
using System.Collections;
using log4net;

namespace Branelix.Pelvono.GUI.Reports
{
  public class FuncValue : IReportFunction
  {
    private string _varName;

    public FuncValue(string varName)
    {
      _varName = varName;
    }

    public string Value(IDictionary<string, string> varTable)
    {
      string val;
      if (varTable.TryGetValue(_varName, out val))
        return val;
      return "";
    }
  }
}
