/*
 * Ways LightImage sizes and places its image; GetDrawRectangles interprets each.
 */
namespace CommonUI.LightUi
{
    public enum LightImageSizeMode
    {
        AutoSize,
        CenterImage,
        AlignCenter,
        AlignLeft,
        AspectFill,
        AutoCropImage,
        ContentSize,
        ShrinkToFit,
        Stretch,
        Zoom,
        ZoomEach
    }
}
