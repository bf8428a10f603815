using System;
using Noodles;
using Noodles.FengShui;
using Noodles.Game;
using Noodles.Input;
using Noodles.N3D;
using Noodles.IO;
using System.IO;

namespace ShuffleBowling.Menu
{
    /// <summary>
    /// Lists saved editor layouts and tells the editor which file to open.
    /// </summary>
    public class EditorFileListMenu : BowlingMenu
    {
        // caches for dynamic scrollbox
        private MenuItem m_baseItem = null;
        private MenuItem m_scrollbox = null;

        public EditorFileListMenu(BowlingMenuSystem parent) : base(parent)
        {
        }

        public override void HasLoaded()
        {
            base.HasLoaded();

            m_scrollbox = Items["scrollbox"];
            // The first child is kept as the clone template; Initialize empties the list and puts
            // it back first.
            m_baseItem = m_scrollbox.children[0];
        }

        public override void Initialize()
        {
            base.Initialize();

            // clear out the scrollbox view
            m_scrollbox.children.Clear();

            // re-add the baseitem as not cloned
            m_scrollbox.children.Add(m_baseItem);

            // makes scrollbox update
            m_scrollbox.Measure();

            // find all the config files
            string[] files = PersistentStorage.GetFilesNames();
            string dir = PersistentStorage.RootFolder();

            // add each file as a button menu item
            for (int i = 0; i < files.Length; i++)
            {
                string filename = files[i];

                // editor files
                if (filename.StartsWith("Editor"))
                {
                    AddConfigToList(m_scrollbox, m_baseItem, filename);
                }
            }
        }

        // need to physically copy the file onto disk
        private void CopyToPersistentStorage(string name)
        {
            Noodles.IO.Stream reader = Noodles.IO.FileStream.OpenResource(name);
            Noodles.IO.FileStream output = PersistentStorage.GetFileStream("Editor/" + Path.GetFileName(name), Noodles.IO.FileMode.CreateNew);
            int len = (int)reader.Length();
            byte[] buffer = new byte[len];
            reader.Read(buffer, 0, len);
            reader.Dispose();
            output.Write(buffer, 0, len);
            output.Flush();
            output.Dispose();
        }

        // one menuitem per file
        private void AddConfigToList(MenuItem scrollbox, MenuItem baseItem, string filename)
        {
            string file = Path.GetFileNameWithoutExtension(filename);
            MenuItem clone = baseItem.Clone(this);
            // Each clone goes 12 pixels below the current content height, and the Measure call
            // afterwards updates that height for the next one.
            clone.y = clone.y + scrollbox.contentSizeHeight + 12;

            // set the text label
            clone.children["text"].text = file;

            // store filename for color coding, etc
            clone.Tag = file;

            // set clone
            clone.Prepare();
            scrollbox.children.Add(clone);
            scrollbox.Measure();
        }

        public override bool HandleAction(MenuItem item, String action)
        {
            bool result = base.HandleAction(item, action);

            switch (action)
            {
                case "set loading":
                    // set the game mode to "editor" so the loading screen knows about it
                    BowlingShell.Mode = ShuffleBowling.Game.GameMode.Editor;

                    // pass the filename to the loading screen
                    if (item.Tag != null)
                    {
                        EditorMenu.FileName = (string)item.Tag;
                    }
                    // no file name, do a new config
                    else
                    {
                        EditorMenu.FileName = null;
                    }

                    break;
            }

            return result;
        }
    }
}
