using Microsoft.Xna.Framework.Graphics;

using Noodles.Font;
using Noodles.Game;

using XnaTexture2D = Microsoft.Xna.Framework.Graphics.Texture2D;
using XnaColor = Microsoft.Xna.Framework.Color;
using XnaRectangle = Microsoft.Xna.Framework.Rectangle;
using XnaVector2 = Microsoft.Xna.Framework.Vector2;
using XnaMatrix = Microsoft.Xna.Framework.Matrix;

namespace Noodles.Rendering
{
    /// <summary>
    /// The 2D drawing surface over the game's SpriteBatch. The clip is a rectangle in screen
    /// pixels, and drawing positions are relative to the clip's top-left corner: a menu item drawn
    /// at (0, 0) inside a clip at (10, 20) lands at (10, 20). Begin resets the clip to the whole
    /// screen. Colours are premultiplied by their alpha, as the textures are.
    /// </summary>
    public class Graphics
    {
        private SpriteBatch m_spriteBatch;
        private XnaTexture2D m_white;
        private Rectangle m_screen;
        private Rectangle m_clip;
        private bool m_begun;

        private readonly RasterizerState m_scissorState = new RasterizerState() { CullMode = CullMode.None, ScissorTestEnable = true };

        private Graphics()
        {
        }

        public static Graphics Create(int width, int height)
        {
            Graphics g = new Graphics();
            g.m_spriteBatch = XnaGame.Instance.SpriteBatch;
            g.m_white = new XnaTexture2D(XnaGame.Instance.GraphicsDevice, 1, 1);
            g.m_white.SetData(new XnaColor[] { XnaColor.White });
            g.m_screen = new Rectangle(0, 0, width, height);
            g.m_clip = g.m_screen;
            return g;
        }

        public void Begin()
        {
            m_clip = m_screen;
            BeginBatch();
        }

        public void End()
        {
            if (m_begun)
            {
                m_spriteBatch.End();
                m_begun = false;
            }
        }

        public Rectangle GetClip()
        {
            return m_clip;
        }

        /// <summary>
        /// What was drawn so far goes out under the old clip before the new one takes effect.
        /// </summary>
        public void SetClip(Rectangle clip)
        {
            bool begun = m_begun;
            End();
            m_clip = clip;
            if (begun)
            {
                BeginBatch();
            }
        }

        private void BeginBatch()
        {
            GraphicsDevice device = XnaGame.Instance.GraphicsDevice;
            device.ScissorRectangle = new XnaRectangle((int)m_clip.X, (int)m_clip.Y, System.Math.Max(0, (int)m_clip.Width), System.Math.Max(0, (int)m_clip.Height));
            m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, m_scissorState, null, XnaMatrix.CreateTranslation(m_clip.X, m_clip.Y, 0));
            m_begun = true;
        }

        public void FillRect(float x, float y, float width, float height, Color color)
        {
            m_spriteBatch.Draw(m_white, new XnaVector2(x, y), null, ToXna(color), 0, XnaVector2.Zero, new XnaVector2(width, height), SpriteEffects.None, 0);
        }

        /// <summary>
        /// Stretches src to dest. origin is in the image's pixels and is where dest's corner sits.
        /// </summary>
        public void DrawRegion(Image image, Rectangle dest, Rectangle src, Color color, float rotation, Vector2 origin, TransformType transform, Vector2 pivot)
        {
            SpriteEffects effects = Effects(transform, ref rotation);
            XnaVector2 scale = new XnaVector2(dest.Width / src.Width, dest.Height / src.Height);
            m_spriteBatch.Draw(image.Texture, new XnaVector2(dest.X, dest.Y), ToXna(src), ToXna(color), rotation, origin, scale, effects, 0);
        }

        /// <summary>
        /// Draws src with origin at position. origin and scale are in the image's scaled units, as
        /// Image.GetWidth gives them.
        /// </summary>
        public void DrawRegion(Image image, Vector2 position, Rectangle src, Color color, float rotation, Vector2 origin, float scale, TransformType transform, Vector2 pivot)
        {
            SpriteEffects effects = Effects(transform, ref rotation);
            float imageScale = image.GetScaling();
            XnaVector2 imageOrigin = new XnaVector2(origin.X / imageScale, origin.Y / imageScale);
            m_spriteBatch.Draw(image.Texture, position, ToXna(src), ToXna(color), rotation, imageOrigin, scale * imageScale, effects, 0);
        }

        /// <summary>
        /// Draws frame (frame, animation) of the pack's logical frame box at (x, y), rotated by
        /// rotation about (pivotX, pivotY) inside the frame's trimmed image.
        /// </summary>
        public void DrawPackedImage(PackedImage pack, float x, float y, int frame, int animation, Color color, float rotation, int pivotX, int pivotY, float scaleX, float scaleY, TransformType transform, int anchorX, int anchorY)
        {
            DrawPackedImage(pack, x, y, pack.GetFrameIndex(animation, frame), (int)transform, color, rotation, pivotX, pivotY, scaleX, scaleY);
        }

        /// <summary>
        /// index is the frame's place in the whole pack file. A frame stored rotated in the pack
        /// is drawn with its rotation when transform is None.
        /// </summary>
        public void DrawPackedImage(PackedImage pack, float x, float y, int index, int transform, Color color, float rotation, int pivotX, int pivotY, float scaleX, float scaleY)
        {
            TransformType type = (TransformType)transform;
            if (type == TransformType.None)
            {
                type = (TransformType)pack.m_rotations[index];
            }
            SpriteEffects effects = Effects(type, ref rotation);
            XnaRectangle src = new XnaRectangle((int)pack.m_xs[index], (int)pack.m_ys[index], (int)pack.m_widths[index], (int)pack.m_heights[index]);
            XnaVector2 position = new XnaVector2(x + (pack.m_lefts[index] + pivotX) * scaleX, y + (pack.m_tops[index] + pivotY) * scaleY);
            m_spriteBatch.Draw(pack.m_image.Texture, position, src, ToXna(color), rotation, new XnaVector2(pivotX, pivotY), new XnaVector2(scaleX, scaleY), effects, 0);
        }

        /// <summary>
        /// Draws text with its top-left corner at (x, y), at the font's scale. A bitmap font draws
        /// one pack frame per character of its charset; spaces advance the font's space width and
        /// characters outside the charset draw nothing.
        /// </summary>
        public void DrawString(FontObject font, string text, float x, float y, Color color, int anchorX, int anchorY)
        {
            if (font.IsSystemFont)
            {
                m_spriteBatch.DrawString(font.SpriteFont, text, new XnaVector2(x, y), ToXna(color), 0, XnaVector2.Zero, font.m_scale, SpriteEffects.None, 0);
                return;
            }
            float cx = x;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (WordWrapping.IsSpace(ch))
                {
                    cx += font.m_spaceWidth * font.m_scale;
                    continue;
                }
                int index = font.m_bitmapCharset.IndexOf(ch);
                if (index >= 0)
                {
                    DrawPackedImage(font.Image, cx, y, index, (int)TransformType.None, color, 0, 0, 0, font.m_scale, font.m_scale);
                    cx += font.Image.GetWidth(index) * font.m_scale;
                }
            }
        }

        public void DrawString(FontObject font, string text, int offset, int length, float x, float y, Color color, int anchorX, int anchorY)
        {
            DrawString(font, text.Substring(offset, length), x, y, color, anchorX, anchorY);
        }

        // ==============================================================================

        private static XnaColor ToXna(Color color)
        {
            return new XnaColor(color.R * color.Alpha, color.G * color.Alpha, color.B * color.Alpha, color.Alpha);
        }

        private static XnaRectangle ToXna(Rectangle rect)
        {
            return new XnaRectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        /// <summary>
        /// Turns a transform into a flip plus a clockwise turn added to rotation.
        /// </summary>
        private static SpriteEffects Effects(TransformType transform, ref float rotation)
        {
            const float quarter = (float)(System.Math.PI / 2);
            switch (transform)
            {
                case TransformType.Mirror:
                    return SpriteEffects.FlipHorizontally;
                case TransformType.MirrorRot180:
                    return SpriteEffects.FlipVertically;
                case TransformType.Rot90:
                    rotation += quarter;
                    return SpriteEffects.None;
                case TransformType.Rot180:
                    rotation += 2 * quarter;
                    return SpriteEffects.None;
                case TransformType.Rot270:
                    rotation += 3 * quarter;
                    return SpriteEffects.None;
                case TransformType.MirrorRot90:
                    rotation += quarter;
                    return SpriteEffects.FlipHorizontally;
                case TransformType.MirrorRot270:
                    rotation += 3 * quarter;
                    return SpriteEffects.FlipHorizontally;
                default:
                    return SpriteEffects.None;
            }
        }
    }
}
