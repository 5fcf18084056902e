/*
 * A dialog view that exposes a file path the caller can both set and read back.
 */
namespace Branelix.Zalsazo.ClientLogic
{
    public interface IBrowseFileView : global::ClientLogic.IDialogView
    {
        string FilePath { get; set; }
    }
}
