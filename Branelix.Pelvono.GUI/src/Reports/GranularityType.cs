namespace Branelix.Pelvono.GUI.Reports
{
    /// <summary>
    /// Unit of the window length, the last argument of an HFT metric name; numbered like the
    /// time steps of client group tasks, from the day (1) down.
    /// </summary>
    public enum GranularityType
    {
        Day = 1,
        Hour = 2,
        Min = 3,
        Sec = 4,
        Msec = 5
    }
}
