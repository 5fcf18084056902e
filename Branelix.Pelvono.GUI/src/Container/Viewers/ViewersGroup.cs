/*
 * Contract for a viewer that is bound to a tree node and applies parameters. It also declares
 * callback delegates that carry a row index, and for flags a new value.
 */
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.SystemStateTree;

namespace Branelix.Pelvono.GUI.Container.Viewers
{

    public interface IViewer
    {
        void       SetNode(SystemStateNode node);
        void       ApplyParams(BaseParams Params);
        bool       IsDisplayed { get; }
        BaseParams Params { get; }
    }

    public delegate void OnChoiceFlagChangeHandler(int index, bool newValue);
    public delegate void OnRowSelectHandler(int index);
}
