using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Noodles.Font;
using Noodles.N3D;

namespace Tests
{
    /// <summary>
    /// The game the tests below the job tests run in: a window of the phone's size with its
    /// graphics device, the renderer and a sprite batch, and the content root, with none of the
    /// shell's loop. A test that needs the game's own shell overrides CreateShell.
    /// </summary>
    class TestHost : Noodles.Game.XnaGame
    {
        static readonly object s_lock = new object();
        static string s_source;

        public TestHost()
        {
            GraphicsDeviceManager gdm = (GraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceManager));
            gdm.PreferredBackBufferWidth = 480;
            gdm.PreferredBackBufferHeight = 800;
            RunOneFrame();
        }

        // Generates the game's content next to the tests (Content/, the XNA content root) once and
        // gives its source folder, 002_ShuffleBowling/Content.
        public static string GenerateContent()
        {
            lock (s_lock)
            {
                if (s_source == null)
                {
                    DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
                    while (!Directory.Exists(Path.Combine(dir.FullName, "002_ShuffleBowling", "Content")))
                    {
                        dir = dir.Parent;
                    }
                    s_source = Path.Combine(dir.FullName, "002_ShuffleBowling", "Content");
                    ContentGen.Program.Generate(s_source, Path.Combine(AppContext.BaseDirectory, "Content"));
                }
                return s_source;
            }
        }

        // The fonts, as the shell loads them.
        public void LoadFonts()
        {
            FontManager.instance = Content.Load<FontManager>("noodles");
            FontManager.Initialize(Services, Content.RootDirectory);
        }

        public override Noodles.Game.NoodlesGame CreateShell()
        {
            return new Noodles.Game.NoodlesGame("Tests");
        }

        protected override void Initialize()
        {
            Renderer.Initialize();
            SpriteBatch = new SpriteBatch(GraphicsDevice);
        }

        protected override void Update(GameTime gameTime)
        {
        }

        protected override void Draw(GameTime gameTime)
        {
        }
    }
}
