namespace Branelix.Pelvono.GUI.SystemStateTree.Params.WhereTable
{
    /// <summary>
    /// Participant kind of the current settings (CurrentSettings.CurrentParticipantType): the
    /// firm groups tab gives 0, the trading account groups tab 2.
    /// </summary>
    public enum ParticipantType
    {
        Firm = 0,
        TrAccount = 2
    }
}
