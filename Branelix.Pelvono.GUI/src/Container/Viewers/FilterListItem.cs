namespace Branelix.Pelvono.GUI.Container.Viewers
{
    /// <summary>
    /// Элемент списка - представление фильтра.
    /// </summary>
    public class FilterListItem
    {
        /// <summary>
        /// Отображаемое значение.
        /// </summary>
        private readonly string _dispItem;
        /// <summary>
        /// Значение объекта.
        /// </summary>
        private readonly object _valueObj;
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="newDispItem">Отображаемое значение.</param>
        /// <param name="newValueObj">Значение объекта.</param>
        public FilterListItem(string newDispItem, object newValueObj)
        {
            // Both values are fixed at construction; the item is immutable afterwards.
            _dispItem = newDispItem;
            _valueObj = newValueObj;
        }

        /// <summary>
        /// Отображаемое значение.
        /// </summary>
        public string DisplayItem
        {
            // The text shown in the list for this filter.
            get { return _dispItem; }
        }

        /// <summary>
        /// Значение объекта.
        /// </summary>
        public object ValueObject
        {
            // The value the filter stands for; it may be of any type.
            get { return _valueObj; }
        }

    }
}
