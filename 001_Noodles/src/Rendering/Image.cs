using System.IO;
using System.Windows;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
// Inside Noodles.Rendering the plain names are the engine's own Texture2D and Color; this file
// works on XNA's.
using XnaTexture2D = Microsoft.Xna.Framework.Graphics.Texture2D;
using XnaColor = Microsoft.Xna.Framework.Color;

using Noodles.Game;

namespace Noodles.Rendering
{
    /// <summary>
    /// Wraps a texture with a draw scale. Bounds stay in texture pixels. GetWidth and GetHeight
    /// apply the scale and truncate, so 101 px at 0.5 gives 50.
    /// </summary>
    public class Image
    {
        internal XnaTexture2D Texture { get; private set; }
        internal Rectangle m_bounds;
        private float m_scale = 1.0f;

        internal Image(XnaTexture2D src, float scale)
        {
            Texture = src;
            m_scale = scale;
            m_bounds = new Rectangle(src.Bounds.X, src.Bounds.Y, src.Bounds.Width, src.Bounds.Height);
        }

        public Rectangle Bounds()
        {
            return m_bounds;
        }

        public int GetWidth()
        {
            return (int)(Texture.Width * m_scale);
        }

        public int GetHeight()
        {
            return (int)(Texture.Height * m_scale);
        }

        public int GetTextureWidth()
        {
            return Texture.Width;
        }

        public int GetTextureHeight()
        {
            return Texture.Height;
        }

        public float GetScaling()
        {
            return m_scale;
        }

        static public Image GetImage(string filename)
        {
            return GetImage(filename, 1.0f);
        }

        static public Image GetImage(string filename, float imageScale)
        {
            // Pipeline textures are used as loaded. Only the stream paths premultiply here.
            XnaTexture2D texture = XnaGame.Instance.Content.Load<XnaTexture2D>(filename);
            return new Image(texture, imageScale);
        }

        static public Image GetImage(IO.Stream stream, float imageScale)
        {
            GraphicsDevice device = XnaGame.Instance.GraphicsDevice;
            XnaTexture2D texture = XnaTexture2D.FromStream(device, stream.BaseStream());
            // Rewinds so the caller can read the stream again.
            stream.Seek(0, IO.SeekOrigin.Begin);

            return new Image(InitializeTextureLoadedFromStream(texture), imageScale);
        }

        /// <summary>
        /// Returns a render target copy whose RGB is multiplied by alpha, with alpha kept. A pixel
        /// (200, 100, 0, 128) becomes about (100, 50, 0, 128). The source texture is disposed.
        /// </summary>
        static XnaTexture2D InitializeTextureLoadedFromStream(XnaTexture2D source)
        {
            GraphicsDevice device = Noodles.Game.XnaGame.Instance.GraphicsDevice;

            // Render into a new target so the colors can be premultiplied by the alpha
            RenderTarget2D scratch = new RenderTarget2D(device, source.Width, source.Height);

            // Blend to multiply the colors by the alpha (don't touch the alpha)
            BlendState blendColor = new BlendState()
            {
                AlphaDestinationBlend = Blend.Zero,
                ColorDestinationBlend = Blend.Zero,
                AlphaSourceBlend = Blend.SourceAlpha,
                ColorSourceBlend = Blend.SourceAlpha,
                ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Green | ColorWriteChannels.Blue,
            };

            // Blend to copy the alpha (don't touch the colors)
            BlendState blendAlpha = new BlendState()
            {
                AlphaDestinationBlend = Blend.Zero,
                ColorDestinationBlend = Blend.Zero,
                AlphaSourceBlend = Blend.One,
                ColorSourceBlend = Blend.One,
                ColorWriteChannels = ColorWriteChannels.Alpha,
            };

            // Draw the premultiplied colors, then copy the alpha channel
            device.SetRenderTarget(scratch);
            // Both destination factors are zero, so the clear color never reaches the result. Each
            // pass writes only its own channels.
            device.Clear(XnaColor.Black);

            using (SpriteBatch spriteBatch = new SpriteBatch(device))
                                    {
                                        spriteBatch.Begin(SpriteSortMode.Immediate, blendColor);
                                        spriteBatch.Draw(source, source.Bounds, XnaColor.White);
                                        spriteBatch.End();
                                        spriteBatch.Begin(SpriteSortMode.Immediate, blendAlpha);
                                        spriteBatch.Draw(source, source.Bounds, XnaColor.White);
                                        spriteBatch.End();
                                    }

            // Done! Unset our RenderTarget so we can work with it
            device.SetRenderTarget(null);
            // Only the copy is kept; the decoded source is released.
            source.Dispose();

            // The target was unset above so it can be drawn as a texture. A RenderTarget2D is a
            // Texture2D.
            return scratch;
        }

        private static XnaTexture2D LoadTextureStream(string assetName)
        {
            GraphicsDevice device = XnaGame.Instance.GraphicsDevice;

            XnaTexture2D texture = null;
            using (Stream fileStream = TitleContainer.OpenStream("Content\\" + assetName + ".png"))
            {
                texture = XnaTexture2D.FromStream(device, fileStream);
            }
            return InitializeTextureLoadedFromStream(texture);
        }

    }
}
