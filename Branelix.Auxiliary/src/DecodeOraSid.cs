using System;
using System.Collections.Generic;

namespace Branelix.Auxiliary
{
    /// <summary>
    /// Получение параметров соединения в Oracle на основе Sid
    /// </summary>
    public static class DecodeOraSid
    {

        /// <param name="sid">
        ///   (DESCRIPTION = 
        ///        (ADDRESS_LIST =
        ///            (ADDRESS =
        ///                (PROTOCOL = TCP)
        ///                (POPT = 1521)
        ///            )
        ///        )
        ///        (CONNECT_DATA =
        ///            (SERVICE_NAME = FS01)
        ///        )
        ///     )
        ///     //Данный пример из TNSNAMES.ORA
        /// </param>
        public static IDictionary<string, string> GetParamList(string sid)
        {
            var varVal = new SortedDictionary<string, string>();
            int begPos = 0,
                endPos = 0;

            // Each pass reads the text between the next ')' and the nearest '(' before it, so only
            // innermost pairs such as "(PROTOCOL = TCP)" produce entries. Outer headers like
            // "(DESCRIPTION =" are skipped because the ')' found belongs to an inner pair.
            while (begPos >= 0 && endPos >= 0)
            {
                begPos = sid.IndexOf('(', endPos);
                if (begPos >= 0)
                {
                    endPos = sid.IndexOf(')', begPos);
                    if (endPos >= 0)
                        begPos = sid.LastIndexOf('(', endPos);
                    // Empty "()" pairs are skipped.
                    if (endPos >= 0 && (endPos - begPos > 1))
                        AddToVarVal(varVal, sid.Substring(begPos + 1, endPos - begPos - 1));
                }
            }

            return varVal;
        }

        private static void AddToVarVal(IDictionary<string, string> varVal, string param)
        {
            // If a fragment has no '=', equalPos is -1 and Substring throws. A repeated name
            // throws from Add.
            int equalPos = param.IndexOf('=');
            // Names are trimmed and uppercased; values are only trimmed.
            var nameParam = param.Substring(0, equalPos).Trim().ToUpper();
            var valueParam = param.Substring(equalPos + 1).Trim();
            varVal.Add(nameParam, valueParam);
        }
    }
}
