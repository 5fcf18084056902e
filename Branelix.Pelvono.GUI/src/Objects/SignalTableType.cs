/*
 * Internal enum with two signal table kinds.
 */
namespace Branelix.Pelvono.GUI.Objects
{
    internal enum SignalTableType
    {
        TabInstrs,
        TabFirms
    }
}
