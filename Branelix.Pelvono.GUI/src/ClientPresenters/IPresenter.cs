namespace Branelix.Pelvono.GUI.ClientPresenters
{
    /// <summary>
    /// Marks the presenters the view factory binds its views to; each view casts it to the
    /// presenter interface it needs.
    /// </summary>
    public interface IPresenter
    {
    }
}
