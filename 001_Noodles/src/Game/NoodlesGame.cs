using System;
using System.Linq;
using Noodles;
using Noodles.IO;
using Noodles.Input;
using Noodles.Rendering;
using Noodles.Font;
using Noodles.Game;
using Noodles.Audio;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#if __MOBILE__
using Microsoft.Xna.Framework.Input.Touch;
#endif

namespace Noodles.Game
{
    public class NoodlesGame
    {
        private string m_name;
        internal XnaGame xnaGame;

        public NoodlesGame(string applicationName)
        {
            m_name = applicationName;
        }

        public string ApplicationName()
        {
            return m_name;
        }

        public int ScreenWidth()
        {
            return xnaGame.ScreenWidth;
        }

        public int ScreenHeight()
        {
            return xnaGame.ScreenHeight;
        }

        public void SetScreenSize(int width, int height)
        {
            xnaGame.SetScreenSize(width, height);
        }

        public void SetTargetFPS(int fps)
        {
            xnaGame.IsFixedTimeStep = true;
            xnaGame.TargetElapsedTime = System.TimeSpan.FromSeconds(1.0 / fps);
        }

        public virtual void QuitApp()
        {
            xnaGame.Exit();
        }

        public virtual ISerializable CreateSerializableObject(string typeName)
        {
            // override this to provide the platform layer
            // with a means to recreate the serializable
            // object from it's saved type name.
            return null;
        }

        internal void InitializeInternals()
        {
            PersistentStorage.Initialize(this);
            PersistentSettings.Initialize(this);
            InternalPersistentSettings.Initialize(this);
            InputManager.Initialize(this);
            AudioManager.Initialize(xnaGame.Services);

            FontManager.instance = xnaGame.Content.Load<FontManager>("noodles");
            FontManager.Initialize(xnaGame.Services, xnaGame.Content.RootDirectory);
        }

        public virtual bool Initialize()
        {
            return true; // default value TRUE
        }

        public virtual void Update(GameTime gameTime)
        {
            InputManager.Update(gameTime);
            AudioManager.Update(gameTime);
        }

        public virtual void Render(GameTime gameTime)
        {
        }

        public virtual void AppStateChanged(Noodles.Game.ApplicationState newState)
        {
        }
    }

}
