using System.Collections.Generic;
using System.Data;
using Branelix.Pelvono.GUI.SystemStateTree;

namespace Branelix.Pelvono.GUI.Reports
{
    /// <summary>
    /// Computes a string from a table of variable values.
    /// </summary>
    public interface IReportFunction {
        string Value(IDictionary<string,string> varTable);
    }

    /// <summary>
    /// Represents the section (the shortest part) in account.
    /// </summary>
    public interface IStrValue
    {
        /// <summary>
        /// Returns the result of the section.
        /// </summary>
        string GetValue();
    }

    /// <summary>
    /// Represents account section.
    /// </summary>
    public interface IStatement
    {
        /// <summary>
        /// Processes section.
        /// </summary>
        VarValue Process();
    }

    /// <summary>
    /// Turns a data row into the string array of output values.
    /// </summary>
    internal delegate string[] PrepareData(DataRow dr, string[] darr);

    /// <summary>
    /// Kinds of report output.
    /// </summary>
    public enum ReportKind
    {
        RepNotify,
        RepRequest,
        RepReport
    }
}
