/*
 * Lets the user pick one code from a dictionary of the chosen type. GetDictionary fetches the
 * items from the data factory, ShowModal hands them with a caption to a dialog made by the view
 * factory, and the picked code comes back, or null on cancel.
 */
using System;
using System.Collections.Generic;
using Branelix.Pelvono.GUI.ClientViews;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.ClientLogic;

namespace Branelix.Pelvono.GUI.ClientPresenters
{
    public interface IChooseDictItemPresenter : IPresenter
    {
        IList<DictionaryItem> GetDictionary();
    }

    public class ChooseDictItemPresenter : IChooseDictItemPresenter
    {
        private DictionaryType _dictType;    
        public ChooseDictItemPresenter(DictionaryType type)
        {
            _dictType = type;
        }

        /// <summary>
        /// Only Board and Security have a caption. Any other DictionaryType throws here, so
        /// ShowModal fails before the dialog is shown.
        /// </summary>
        private string DictTypeToString()
        {
            switch (_dictType)
            {
                case DictionaryType.Board:
                    return "Режимы торгов";                    
                case DictionaryType.Security:
                    return "Инструменты";                    
            }
            throw new Exception();
        }

        public string ShowModal()
        {
            // The dialog gets this presenter, so it can call GetDictionary again itself.
            IChooseDictItemDialog dialog = ViewManager.ViewFactory.CreateChooseDictItemView(this);
            dialog.SetDictionary(GetDictionary(), DictTypeToString());
            if (dialog.ShowModal())
                return dialog.SelectedDictCode;
            else
                return null;
        }

        public IList<DictionaryItem> GetDictionary()
        {
            return Branelix.Pelvono.GUI.ClientViews.DataManager.DataFactory.GetDictionary(_dictType);
        }
    }
}
