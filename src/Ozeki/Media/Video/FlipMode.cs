namespace Ozeki.Media.Video
{
    /// <summary>
    /// Ways of flipping an image.
    /// </summary>
    public enum FlipMode
    {
        None = 0,
        FlipX = 1,
        FlipY = 2,
        /// <summary>
        /// FlipXY equals FlipX | FlipY, although the enum has no [Flags] attribute.
        /// </summary>
        FlipXY = 3,
    }
}
