using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Noodles.FengShui;
using Noodles.Game;
using ShuffleBowling;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Tests
{
    // The job tests of a class run in the order they are written: one use of the program, from its
    // start on.
    public class WrittenOrder : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => ((ReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
        }
    }

    /// <summary>
    /// Runs the program as its start does (Program.Main: EntryPoint, PhoneHost, Run) on a thread of
    /// its own, and steps it a frame at a time. The finger and Back reach the game through
    /// PhoneHost, as the mouse and Escape do; the test's finger is read at the start of each frame,
    /// and the frame is held there until the test lets it run.
    /// MonoGame has one game and window per process: this is the job tests' class fixture in the
    /// "Graphics" collection, whose classes run one after another, so the game lives while the job
    /// tests run and never beside another test's game.
    /// </summary>
    public class GameDriver : IDisposable
    {
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "m_menu")]
        static extern ref BowlingMenuSystem MenuSystemOf(BowlingShell shell);

        // MonoGame takes the first thread that touches it for the UI thread, and the loop runs the
        // queued graphics work there (Threading.Run): while the game runs, that is its own thread.
        static readonly FieldInfo s_uiThread = typeof(Microsoft.Xna.Framework.Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetField("_mainThreadId", BindingFlags.NonPublic | BindingFlags.Static);

        // The GL contexts of games already disposed wait in a list for the next run loop to delete
        // them (GraphicsDevice.DisposeContexts). The tests' small games have no run loop, and their
        // displays closed when they quit SDL: left in the list, the game's loop deletes them and crashes.
        static readonly FieldInfo s_deadContexts = typeof(Microsoft.Xna.Framework.Graphics.GraphicsDevice)
            .GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static);

        // A disposed game shuts OpenAL down but leaves the sound system marked as started, so the
        // next game in the process would find no OpenAL; marked as not started, it starts it again.
        static readonly FieldInfo s_soundState = typeof(Microsoft.Xna.Framework.Audio.SoundEffect)
            .GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);

        // Marks the sound system as not started, so the next game in the process starts OpenAL.
        internal static void RestartSound()
        {
            s_soundState.SetValue(null, Enum.ToObject(s_soundState.FieldType, 0));
        }

        readonly Thread m_thread;
        readonly SemaphoreSlim m_run = new SemaphoreSlim(0);
        readonly SemaphoreSlim m_held = new SemaphoreSlim(0);
        readonly object m_uiThreadBefore;
        Exception m_error;
        volatile bool m_ended;
        volatile bool m_quit;
        int m_x, m_y;
        volatile bool m_down, m_back;

        /// <summary>The game's storage folder, fresh for this run.</summary>
        public string Storage { get; private set; }

        /// <summary>Frames run so far.</summary>
        public int Frame { get; private set; }

        /// <summary>The menus that have been current, in turn, since the start.</summary>
        public List<string> History { get; private set; }

        public GameDriver()
        {
            History = new List<string>();
            Storage = Path.Combine(Path.GetTempPath(), "jobtests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("NOODLES_STORAGE", Storage);
            // TitleSpecificSettings.xml is read from the working folder, beside the program.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);

            PhoneHost.ReadPointer = HoldFrame;
            PhoneHost.ReadBack = () => m_back;

            ((List<IntPtr>)s_deadContexts.GetValue(null)).Clear();
            RestartSound();
            // The actors of an earlier game in the process (its room) are drawn with its disposed device.
            foreach (string list in new[] { "ActorList", "ActorDrawList" })
            {
                ((System.Collections.IList)typeof(Noodles.N3D.N3DActor).GetField(list, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            }
            m_uiThreadBefore = s_uiThread.GetValue(null);
            m_thread = new Thread(() =>
            {
                try
                {
                    s_uiThread.SetValue(null, Environment.CurrentManagedThreadId);
                    Program.Main();
                }
                catch (Exception e)
                {
                    m_error = e;
                }
                finally
                {
                    m_ended = true;
                    m_held.Release();
                }
            });
            m_thread.Name = "Game";
            m_thread.Start();
            WaitForHold();
        }

        // The game thread, at the start of each update: wait for the test, then hand over its finger.
        MouseState HoldFrame()
        {
            if (!m_quit)
            {
                m_held.Release();
                m_run.Wait();
                if (m_quit)
                {
                    // The shell keeps the running game in a static; the next class's game starts
                    // without it, as a new process would.
                    BowlingShell.DestroyGame();
                    XnaGame.Instance.Exit();
                }
            }
            // Time the test spends between frames is not game time: one update per loop, as when
            // the game keeps up with its 30 frames a second.
            XnaGame.Instance.MaxElapsedTime = XnaGame.Instance.TargetElapsedTime;
            return new MouseState(m_x, m_y, 0, m_down ? ButtonState.Pressed : ButtonState.Released,
                ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        void WaitForHold()
        {
            if (!m_held.Wait(TimeSpan.FromSeconds(60)))
            {
                throw new TimeoutException("The game did not finish frame " + Frame + " within a minute.");
            }
            if (m_ended)
            {
                throw new InvalidOperationException("The game has ended, at frame " + Frame + ".", m_error);
            }
        }

        // FRAMES =======================================================================

        /// <summary>Runs n frames (update and draw).</summary>
        public void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                if (m_ended)
                {
                    throw new InvalidOperationException("The game has ended, at frame " + Frame + ".", m_error);
                }
                m_run.Release();
                WaitForHold();
                Frame++;
                if (MenuName != null && (History.Count == 0 || History[History.Count - 1] != MenuName))
                {
                    History.Add(MenuName);
                }
            }
        }

        /// <summary>Runs frames until the condition holds, at most maxFrames; fails after that.</summary>
        public void WaitFor(Func<bool> condition, int maxFrames, string what)
        {
            for (int i = 0; !condition(); i++)
            {
                if (i == maxFrames)
                {
                    Assert.Fail("After " + maxFrames + " frames, still waiting for " + what + " (menu: " + MenuName + ").");
                }
                Frames(1);
            }
        }

        /// <summary>Runs frames until the named menu is current and has finished coming in.</summary>
        public void WaitForMenu(string name, int maxFrames = 300)
        {
            WaitFor(() => Menus != null && Menus.nextMenu == null && Menus.currentMenu != null
                && Menus.currentMenu.name == name && Menus.currentMenu.state == MenuState.Active, maxFrames, "menu " + name);
        }

        // INPUT ========================================================================

        /// <summary>A finger down at (x, y) for two frames, then up.</summary>
        public void Tap(int x, int y)
        {
            m_x = x;
            m_y = y;
            m_down = true;
            Frames(2);
            m_down = false;
            Frames(1);
        }

        /// <summary>Taps the centre of the current menu's item of that name.</summary>
        public void Tap(string itemName)
        {
            MenuItem item = Item(itemName);
            Assert.True(item != null, "menu " + MenuName + " has no item " + itemName);
            Tap(item);
        }

        /// <summary>Taps the centre of a menu item (e.g. one of several clones of the same name).</summary>
        public void Tap(MenuItem item)
        {
            Noodles.Vector2 corner = Corner(item);
            Tap((int)corner.X + item.getWidth() / 2, (int)corner.Y + item.getHeight() / 2);
        }

        /// <summary>A finger down at one point, moved evenly to another over the given frames, then up.</summary>
        public void Flick(int x0, int y0, int x1, int y1, int frames)
        {
            m_x = x0;
            m_y = y0;
            m_down = true;
            Frames(1);
            for (int i = 1; i <= frames; i++)
            {
                m_x = x0 + (x1 - x0) * i / frames;
                m_y = y0 + (y1 - y0) * i / frames;
                Frames(1);
            }
            m_down = false;
            Frames(1);
        }

        /// <summary>The phone's Back key, pressed for two frames and let go.</summary>
        public void Back()
        {
            m_back = true;
            Frames(2);
            m_back = false;
            Frames(2);
        }

        // LOOKUPS ======================================================================

        public EntryPoint Game
        {
            get { return (EntryPoint)XnaGame.Instance; }
        }

        /// <summary>The shell's menu system, null until the shell's first update.</summary>
        public BowlingMenuSystem Menus
        {
            get { return BowlingShell.Instance() == null ? null : MenuSystemOf(BowlingShell.Instance()); }
        }

        public Menu CurrentMenu
        {
            get { return Menus == null ? null : Menus.currentMenu; }
        }

        public string MenuName
        {
            get { return CurrentMenu == null ? null : CurrentMenu.name; }
        }

        /// <summary>An item of the current menu by name, at any depth (the first found).</summary>
        public MenuItem Item(string name)
        {
            return CurrentMenu.Items[name];
        }

        // The item's top-left corner on the screen, as the menu's touch test places it.
        static Noodles.Vector2 Corner(MenuItem item)
        {
            float x = item.dx + item.x;
            float y = item.dy + item.y;
            if (item.parent != null)
            {
                Noodles.Vector2 p = Corner(item.parent);
                x += (int)(p.X + item.parent.scroll_x);
                y += (int)(p.Y + item.parent.scroll_y);
            }
            if ((item.alignment & Noodles.Alignment.HCENTER) != 0)
                x -= item.getWidth() / 2;
            else if ((item.alignment & Noodles.Alignment.RIGHT) != 0)
                x -= item.getWidth();
            if ((item.alignment & Noodles.Alignment.VCENTER) != 0)
                y -= item.getHeight() / 2;
            else if ((item.alignment & Noodles.Alignment.BOTTOM) != 0)
                y -= item.getHeight();
            return new Noodles.Vector2(x, y);
        }

        // ==============================================================================

        public void Dispose()
        {
            // The game quits as when Back leaves the main menu: Exit, then Run returns.
            m_quit = true;
            m_run.Release();
            m_thread.Join(TimeSpan.FromSeconds(30));
            s_uiThread.SetValue(null, m_uiThreadBefore);
            PhoneHost.ReadPointer = Mouse.GetState;
            PhoneHost.ReadBack = () => Keyboard.GetState().IsKeyDown(Keys.Escape);
            try
            {
                Directory.Delete(Storage, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
