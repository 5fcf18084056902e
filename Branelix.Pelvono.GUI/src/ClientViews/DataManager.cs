/*
 * Holds the process-wide IDataFactory. Once a non-null factory is set, any later assignment throws
 * InvalidOperationException, so startup sets it once and other code only reads it.
 */
using System;
using Branelix.Pelvono.GUI.ClientPresenters;

namespace Branelix.Pelvono.GUI.ClientViews
{
    public static class DataManager
    {
        private static IDataFactory _dataFactory;

        public static IDataFactory DataFactory
        {
            get { return _dataFactory; }
            set
            {
                if (_dataFactory != null)
                    throw new InvalidOperationException("DataFactory already set");

                _dataFactory = value;
            }
        }
    }
}
