namespace Branelix.Pelvono.GUI.SystemStateTree.Params.WhereTable
{
    /// <summary>
    /// Participant kind of the current settings (CurrentSettings.CurrentParticipantType): the
    /// firms and firm groups tabs give 0, the trading accounts and their groups tabs 2.
    /// </summary>
    public enum ParticipantType
    {
        Firm = 0,
        TrAccount = 2
    }
}
