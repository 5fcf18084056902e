/*
 * A dialog that is handed a named list of dictionary items and reports the code that was selected.
 */
using System.Collections.Generic;
using Branelix.Zalsazo.LogicalRepresentation;

namespace Branelix.Zalsazo.ClientLogic
{
    public interface IChooseDictItemDialog : global::ClientLogic.IDialogView
    {
        string SelectedDictCode { get; }
        void SetDictionary(IList<DictionaryItem> dictionary, string dictName);
    }
}
