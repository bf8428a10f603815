namespace Noodles.Rendering
{
    /// <summary>
    /// Pixel layouts for Texture2D.CreateTexture(width, height, format).
    /// </summary>
    public enum TextureFormats
    {
        RGBA8888,
        RGB565,
        RGBA4444
    }
}
