namespace Branelix.Pelvono.GUI.Container.Viewers
{
    /// <summary>
    /// Period of a spread chart; the values are SpreadView.ConstToday and ConstHistory.
    /// </summary>
    public enum OptionsSpread
    {
        Day = SpreadView.ConstToday,
        Interval = SpreadView.ConstHistory
    }
}
