/*
 * A dialog view holding a group's ID, name and description, the same three fields Import and
 * Export store for each group.
 */
namespace Branelix.Zalsazo.ClientLogic
{
    public interface ICreateClientGroupView : global::ClientLogic.IDialogView
    {
        string Id { get; set; }
        string GroupName { get; set; }
        string GroupDescription { get; set; }
        
    }
}
