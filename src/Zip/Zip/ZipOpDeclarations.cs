/*
 * Declares the overwrite-prompt answers and the callback type that receives ZipProgress.
 */
namespace Zip
{
    public enum OverwriteDialogResult
    {
        Yes,
        YesToAll,
        No,
        NoToAll,
        Cancel,
    }

    public delegate void ZipProgressHandler(ZipProgress progress);
}
