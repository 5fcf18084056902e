/*
 * Reference-counts use of the native Matching.dll library. Raising Connections from zero to a
 * positive count calls its Init export, and bringing the count back to zero calls UnInit. The
 * public externs forward security and ask/bid list calls straight to the library.
 */
using System.Runtime.InteropServices;

namespace Branelix.Pelvono.GUI.Tools
{
    public static class MatchingTool
    {
        private static int _mConnections;

        [DllImport("Matching.dll", EntryPoint = "Init", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Initialise();

        [DllImport("Matching.dll", EntryPoint = "UnInit", CallingConvention = CallingConvention.Cdecl)]
        private static extern void UnInitialise();

        [DllImport("Matching.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ProcessEvents(string data);

        [DllImport("Matching.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AddSecurity(string secname, string secboard);

        [DllImport("Matching.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClearSecurity(string secname, string secboard);

        [DllImport("Matching.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetAskList(string secname, string secboard);

        [DllImport("Matching.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetBidList(string secname, string secboard);

        public static int Connections
        {
            get { return _mConnections; }
            set
            {
                // Negative values are ignored; for example, 0 to 1 calls Initialise, 1 to 2 calls
                // nothing, and 2 to 0 calls UnInitialise, while any move between positive counts
                // only updates the stored value.
                if(value < 0) return;
                var oldValue = _mConnections;
                _mConnections = value;
                if(_mConnections == 0 && oldValue > 0)
                {
                    UnInitialise();
                }
                if(oldValue == 0 && _mConnections > 0)
                {
                    Initialise();
                }
            }
        }
    }
} 
