/*
 * Two display styles for a wait dialog: an endless marquee or a progress bar.
 */
namespace CommonUI.Files
{
    public enum WaitDialogStyleTypes
    {
        Marquee,
        ProgressBar
    }
}
