/*
 * Maps several synonym keys to one shared string. SynonimDictionary stores each value once in a
 * list and points every key at its index. FuncSwitch uses it to translate the text of another
 * report function into a case value, and gives an empty string when the operand is null or no case
 * matches.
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
  internal sealed class SynonimDictionary
  {
    private Dictionary<string, int> _keysDict;
    private List<string> _valuesList;

    public SynonimDictionary()
    {
      _keysDict = new Dictionary<string, int>();
      _valuesList = new List<string>();
    }

    public bool TryGetValue(string key, out string val)
    {
      int index;
      if (!_keysDict.TryGetValue(key, out index))
      {
        val = null;
        return false;
      }
      else
      {
        val = _valuesList[index];
        return true;
      }
    }

    public void Add(IEnumerable<string> keyList, string value)
    {
      _valuesList.Add(value);
      int index = _valuesList.Count - 1;
      // Dictionary.Add throws ArgumentException on a key that was already added, here or in an
      // earlier call; by then the value is already in the list.
      foreach (var keyElem in keyList)
        _keysDict.Add(keyElem, index);
    }
  }

  public class FuncSwitch : IReportFunction
  {
    private IReportFunction _operand;
    private SynonimDictionary _map;

    public FuncSwitch(IReportFunction operFunction)
    {
      _operand = operFunction;
      _map = new SynonimDictionary();
    }

    public void AddCase(IEnumerable<string> keyList, string value)
    {
      _map.Add(keyList, value);
    }

    public string Value(IDictionary<string, string> varTable)
    {
      if (_operand == null)
        return "";
      string oper = _operand.Value(varTable);
      string val;
      if (!_map.TryGetValue(oper, out val))
        return "";
      return val;
    }
  }
}
