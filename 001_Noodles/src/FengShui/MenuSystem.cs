/*
 * Keeps one menu current, a stack of earlier menus behind it, and an optional menu waiting to
 * replace it. Load builds a menu and its items from a content definition, taking each item's
 * image, packed image or font from a cache. Then set() and back() pick the waiting menu, and
 * Process swaps it in once the current menu's update reports done. On the swap, unload releases
 * assets that no kept menu still uses, and a returning menu reloads what it lost. Process also
 * sends the first touch point to the current menu; Render draws visible stacked menus, then the
 * current one.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Media;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using Microsoft.Xna.Framework.Content;

using Noodles;


using Noodles.IO;
using Noodles.Game;

using Noodles.Rendering;
using Noodles.Input;

//--------------------------       MenuSystem     --------------------------
// Manage the current menu -
//		query its items; while watching the current Input Device
//		handle loading of the menu and its items into/out of memory.
//		
//	Only 1 main menu is active at any given moment
//		push() is for menu's that are not modal
//		set() and back() are for menu's that are modal

namespace Noodles.FengShui
{
    public class MenuSystem
    {
        /// <summary>
        /// Both sizes are static, so every MenuSystem instance and the Width/Height properties read
        /// and write the same pair of values.
        /// </summary>
        public static int SCREEN_W = 0;
        public static int SCREEN_H = 0;

        /// <summary>
        /// Set by processMenu whenever an updated menu reports dirty, and cleared at the end of
        /// each Render.
        /// </summary>
        bool IsDirty = true;
        public bool BackBuffer = false;
        public int Width { get { return SCREEN_W; } set { SCREEN_W = value; } }
        public int Height { get { return SCREEN_H; } set { SCREEN_H = value; } }

        public string AssetPath { get; set; }
        public string MenuPath { get; set; }
        public MenuControlStyle ControlStyle { get; set; }

        /// <summary>
        /// Language dictionary that items of the text types look up through their text_key when
        /// they have no literal text.
        /// </summary>
        public Noodles.Collections.Dictionary<string, string> Text { get; protected set; }

        /// <summary>
        /// currentMenu is updated, drawn and given input; nextMenu, when not null, is the menu that
        /// Process will swap in once currentMenu reports done.
        /// </summary>
        public Menu currentMenu = null;
        public Menu nextMenu = null;
        public Microsoft.Xna.Framework.Game Game {get;protected set;}

        //This is for storing a list of menus that will be loaded at a later time.
        public Noodles.Collections.Dictionary<string, object> assets;
        /// <summary>
        /// Used as a stack through the Push/Pop extensions below: index 0 is the oldest menu and
        /// the last index the most recent.
        /// </summary>
        public Noodles.Collections.List<Menu> previousMenus;

        public MenuSystem(Noodles.Collections.Dictionary<string, string> text, int width, int height)
        {
            // The collections are created first, so the stack and the shared cache exist before
            // any menu can be loaded.
            init();
            ControlStyle = MenuControlStyle.MOUSE;
            Game = XnaGame.Instance;

            Text = text;
            SCREEN_W = width;
            SCREEN_H = height;
        }

        void init()
        {
            previousMenus = new Noodles.Collections.List<Menu>();
            assets = new Noodles.Collections.Dictionary<string, object>();
        }

        /// <summary>
        /// Empty virtual hook that a subclass can override to fill the shared assets cache.
        /// </summary>
        public virtual void preloadAssets()
        {
        }

        /// <summary>
        /// Factory point for subclasses to return their own Menu type; the base version ignores the
        /// name.
        /// </summary>
        public virtual Menu CreateMenu(string name)
        {
            return new Menu(this);
        }

        //Loads a menu from a definition file.
        public Menu Load(string menu_name)
        {
            // The order here matters: the menu is named and preloaded before its definition is
            // read.
            Menu menu = CreateMenu(menu_name);
            menu.name = menu_name;
            menu.Preload();
            // When no separate menu path is set, definitions are looked up under AssetPath. The
            // name is joined by plain concatenation, so the path must already end with its
            // separator.
            if (MenuPath == null)
            {
                MenuPath = AssetPath;
            }
            MenuData data = XnaGame.Instance.Content.Load<MenuData>(MenuPath + menu_name);
            menu.Width = Width;
            menu.Height = Height;
            menu.BaseWidth = data.Width;
            menu.BaseHeight = data.Height;
            // The content manager stays locked while the menu's own content and every item's
            // assets are loaded.
            lock (XnaGame.Instance.Content)
            {
                menu.LoadContent();
                for (int i = 0; i < data.Items.Count; i++)
                {
                    MenuItemData itemData = data.Items[i];
                    // Only top-level definitions go into menu.Items; their children are built
                    // recursively and hang off their parent item.
                    MenuItem item = menu.CreateMenuItem(itemData.GetValueAsString("name"));
                    InitializeMenuItem(menu, item, itemData);
                    menu.Items.Add(item);
                    loadMenuItem(menu, item);
                }
            }

            // Prepare runs only after every item is in the list and its assets are resolved.
            for (int i = 0; i < menu.Items.Count; i++)
            {
                MenuItem item = menu.Items[i];
                item.Prepare();
            }

            menu.HasLoaded();
            // Whichever item the menu selected during loading gets its focus notification last.
            if (menu.selectedItem != null)
            {
                menu.selectedItem.GotFocus();
            }

            return menu;
        }

        /// <summary>
        /// Passes each stored value to the item and measures it. It then rebuilds the children from
        /// scratch, clearing any left from a previous initialization, and links each child to its
        /// parent before recursing.
        /// </summary>
        private void InitializeMenuItem(Menu menu, MenuItem item, MenuItemData data)
        {
            foreach (string key in data.Values.Keys)
            {
                item.SetValue(data.Values[key]);
            }
            item.Measure();

            item.children.Clear();
            MenuItem childItem;
            foreach (MenuItemData itemData in data.Children)
            {
                childItem = menu.CreateMenuItem(itemData.GetValueAsString("name"));
                InitializeMenuItem(menu, childItem, itemData);
                childItem.parent = item;
                item.children.Add(childItem);
            }
        }

        //Loads all the menu items for a menu as specified by a definition.
        private void loadMenuItem(Menu menu, MenuItem item)
        {
            // An item without an image or font name cannot be resolved to an asset, so it is
            // treated as a placement item.
            if (item.img_name == null || item.img_name.Length == 0)
            {
                item.type = MenuItemType.TYPE_PLACEMENT;
            }
            try
            {
                // Each asset is taken from the menu's own local assets first, then from the shared
                // cache. Otherwise it is loaded and, for images and packed images, recorded in
                // localAssets so that unload can later release it.
                switch (item.type)
                {
                    case MenuItemType.TYPE_IMAGE:
                        if (menu.localAssets.ContainsKey(item.img_name))
                        {
                            item.image = (Image)menu.localAssets[item.img_name];
                        }
                        else if (assets.ContainsKey(item.img_name))
                        {
                            item.image = (Image)assets[item.img_name];
                        }
                        else
                        {
                            item.image = Noodles.Rendering.Image.GetImage(AssetPath + item.img_name);
                            menu.localAssets.Add(item.img_name, item.image);
                        }
                        break;
                    case MenuItemType.TYPE_PACKED:
                    case MenuItemType.TYPE_BUTTON:
                        if (menu.localAssets.ContainsKey(item.img_name))
                        {
                            item.pack = (PackedImage)menu.localAssets[item.img_name];
                        }
                        else if (assets.ContainsKey(item.img_name))
                        {
                            item.pack = (PackedImage)assets[item.img_name];
                        }
                        else
                        {
                            item.pack = new PackedImage();
                            item.pack.Initialize(AssetPath + item.img_name);
                            menu.localAssets.Add(item.img_name, item.pack);
                        }
                        break;
                    case MenuItemType.TYPE_TEXT:
                    case MenuItemType.TYPE_MARQUEE_TEXT:
                    case MenuItemType.TYPE_WRAPPED_TEXT:
                        if (menu.localAssets.ContainsKey(item.img_name))
                        {
                            item.font = (Noodles.Font.FontObject)menu.localAssets[item.img_name];
                        }
                        else if (assets.ContainsKey(item.img_name))
                        {
                            item.font = (Noodles.Font.FontObject)assets[item.img_name];
                        }
                        else
                        {
                            // Unlike images and packed images, a font created here is not recorded
                            // in the menu's localAssets.
                            item.font = Noodles.Font.FontManager.CreateFontObject(item.img_name);

                        }

                        //Set the text from the language dictionary.
                        if (item.text == null || item.text.Length <= 0)
                        {
                            if (item.text_key.Length == 0)
                            {
                                item.text = "";
                            }
                            else
                            {
                                if (Text.ContainsKey(item.text_key))
                                {
                                    item.text = Text[item.text_key];
                                }
                                else
                                {
                                    item.text = string.Format("missing [{0}]!!!", item.text_key);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception)
            {
                // Any failure while resolving the asset, such as a failed load or a cached object
                // of another type, demotes the item to a placement item instead of stopping the
                // menu load.
                item.type = MenuItemType.TYPE_PLACEMENT;
            }

            // Children are resolved recursively after their parent.
            for (int i = 0; i < item.children.Count; i++)
            {
                MenuItem child = item.children[i];
                loadMenuItem(menu, child);
                if (!item.children.ContainsKey(child.name))
                    item.children.Add(child);
            }

            // Measured again now that the image, pack or font is known.
            item.Measure();
        }

        //Unloads a menu and it's local assets if they are not shared by previously kept menus.
        public void unload(Menu menu)
        {
            // A menu that opts out keeps its assets and is not marked, so it is not reloaded when
            // it returns.
            if (menu.ShouldUnloadContent)
            {
                // The flag tells Process to reload this menu's content and items if it ever
                // becomes current again.
                menu.WasUnloaded = true;

                //Unloads all assets that were loaded from the parent menu(s)
                for (int i = 0; i < menu.localAssets.Keys().Count(); i++)
                {
                    string assetName = menu.localAssets.Keys()[i];
                    // The menu coming next is already off the stack, so it is checked first.
                    bool found = nextMenu != null && nextMenu != menu && nextMenu.localAssets.ContainsKey(assetName);
                    // An asset is still in use if the waiting menu or any stacked menu other than
                    // this one lists the same name; only assets found nowhere else are released
                    // from the content manager.
                    for (int j = 0; j < previousMenus.Count(); j++)
                    {
                        Menu m = previousMenus[j];
                        if (!m.Equals(menu) && m.localAssets.ContainsKey(assetName))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        ContentManager.Unload(AssetPath + assetName);
                    }
                }

                // The local list is emptied in every case, including for names that stayed loaded
                // because another menu shares them.
                menu.localAssets.Clear();
            }
        }

        // push a menu onto the current menu.  For modal usage, use set.
        public void push(string menu_name)
        {
            // Non-modal: the new menu takes over at once, with no transition out, and the old one
            // goes on the stack, where Render keeps drawing it if it is visible.
            Menu menu = Load(menu_name);
            if (currentMenu != null)
            {
                previousMenus.Push(currentMenu);
                currentMenu = menu;
            }
            else
            {
                currentMenu = menu;
            }
        }

        // set unloads the current menu and loads a new one and makes it current
        public void set(string menu_name)
        {
            set(Load(menu_name));
        }

        /// <summary>
        /// With no current menu, the new one becomes current immediately and starts its transition
        /// in.
        /// </summary>
        public void set(Menu menu)
        {
            if (currentMenu != null)
            {
                // A swap is already pending, so the waiting menu goes onto the stack and is
                // replaced; the current menu was already pushed when that swap began. For example,
                // set(B) then set(C) before the swap leaves the stack as [A, B] with C waiting.
                if(nextMenu != null)
                {
                    previousMenus.Push(nextMenu);
                    nextMenu = menu;
                }
                else
                {
                    // First request: the current menu is kept on the stack and starts
                    // transitioning out; Process does the actual swap.
                    nextMenu = menu;
                    previousMenus.Push(currentMenu);
                    currentMenu.StartTransitionOut();
                }
            }
            else
            {
                currentMenu = menu;
                menu.Initialize();
                currentMenu.StartTransitionIn();
            }
        }

        public void back()
        {
            // The current menu is not pushed back, so going back discards it; Process unloads it
            // when the swap happens. With an empty stack nothing happens.
            if (previousMenus.Count() > 0)
            {
                nextMenu = previousMenus.Pop();
                // The current menu is made visible again so it stays drawn while it transitions
                // out.
                currentMenu.visible = true;
                currentMenu.StartTransitionOut();
            }
        }

        /// <summary>
        /// Pops until a menu with the given name is found or the stack is empty, dropping every
        /// menu popped on the way. With stack [A, B, C], back("A") makes A the waiting menu and
        /// returns true. back("X") also ends with A waiting and an empty stack, but returns false.
        /// </summary>
        public bool back(string menu_name)
        {
            if (previousMenus.Count() > 0)
            {
                nextMenu = previousMenus.Pop();
                while (previousMenus.Count() > 0 && !nextMenu.name.Equals(menu_name))
                {
                    nextMenu = previousMenus.Pop();
                }

                if (nextMenu != null)
                {
                    currentMenu.visible = true;
                    currentMenu.StartTransitionOut();

                    return nextMenu.name.Equals(menu_name);
                }
            }

            return false;
        }

        /// <summary>
        /// Each frame the current menu is updated first, because its done state decides whether a
        /// pending swap can happen in this frame.
        /// </summary>
        public virtual void Process(GameTime gameTime)
        {
            bool done = true;
            if (currentMenu != null)
            {
                done = processMenu(gameTime, currentMenu);

                if (nextMenu != null)
                {
                    // The swap waits until the outgoing menu's update reports done. It is then
                    // hidden, finished and unloaded before the next menu is restored, so assets
                    // shared with the next menu are kept by the check in unload.
                    if (done)
                    {
                        currentMenu.visible = false;
                        currentMenu.Finished();

                        unload(currentMenu);

                        // A menu whose content was released while it sat on the stack reloads its
                        // content, re-resolves every item's assets and prepares the items again
                        // before initialization.
                        if (nextMenu.WasUnloaded)
                        {
                            nextMenu.WasUnloaded = false;
                            nextMenu.LoadContent();
                            for (int i = 0; i < nextMenu.Items.Count; i++)
                            {
                                loadMenuItem(nextMenu, nextMenu.Items[i]);
                            }

                            foreach (MenuItem item in nextMenu.Items)
                            {
                                item.Prepare();
                            }
                        }

                        nextMenu.Initialize();

                        currentMenu = nextMenu;
                        currentMenu.StartTransitionIn();
                        nextMenu = null;
                    }
                }

                // Only the first touch point is forwarded each frame, and only while a current
                // menu exists.
                TouchDevice device = InputManager.GetTouchInput();
                if (device.IsConnected())
                {
                    TouchCollection collection = device.GetState();
                    if (collection.Count() > 0)
                    {
                        TouchLocation location = collection.Get(0);
                        handleTouch(gameTime, location);
                    }
                }
            }
        }

        public virtual bool processMenu(GameTime gameTime, Menu menu)
        {
            menu.Update(gameTime);
            this.IsDirty |= menu.IsDirty;

            // Reports done when the menu's state is VISIBLE; Process uses this value to gate the
            // swap.
            return menu.state == MenuState.VISIBLE;
        }

        /// <summary>
        /// Both input handlers forward to currentMenu without a null check, so they need a current
        /// menu.
        /// </summary>
        public virtual bool handleInput(GameTime gameTime, GamePadDevice gamepad)
        {
            return currentMenu.HandleInput(gameTime, gamepad);
        }

        public virtual bool handleTouch(GameTime gameTime, TouchLocation touch)
        {
            return currentMenu.HandleTouch(gameTime, touch);
        }

        /// <summary>
        /// For a single action, both the menu's handler and this system's handler always run, and
        /// the action counts as handled if either one takes it.
        /// </summary>
        public bool actionHandler(Menu menu, MenuItem sourceItem, string action)
        {
            bool handled = false;
            if (menu.HandleAction(sourceItem, action))
            {
                handled = true;
            }
            if (handleAction(menu, sourceItem, action))
            {
                handled = true;
            }
            return handled;
        }

        /// <summary>
        /// For a list, each action is tried on the menu first, and the system handler runs only
        /// when the menu does not handle it.
        /// </summary>
        public bool actionHandler(Menu menu, MenuItem sourceItem, string[] actions)
        {
            bool handled = false;
            for (int i = 0; i < actions.Length; i++)
            {
                string action = actions[i];
                if (menu.HandleAction(sourceItem, action))
                    handled = true;
                else if (handleAction(menu, sourceItem, action))
                    handled = true;
            }
            return handled;
        }


        public virtual bool handleAction(Menu menu, MenuItem sourceItem, string action)
        {
            // Everything after the fifth character names the target menu: "back Main" calls
            // back("Main"). Plain "back", or "back " with nothing after it, calls back().
            if (action.StartsWith("back"))
            {
                if (action.Length > 5)
                {
                    string menuname = action.Substring(5);
                    back(menuname);
                }
                else
                {
                    back();
                }
                return true;
            }
            else if (action.StartsWith("set "))
            {
                string menuname = action.Substring(4);
                set(Load(menuname));
                return true;
            }
            else if (action.StartsWith("toggle "))
            {
                // Flips visibility at once with zero time; the action reports handled even when no
                // item has that name.
                string itemname = action.Substring(7);
                MenuItem item = menu.Items[itemname];
                if (item != null)
                {
                    if (item.isHidden)
                    {
                        item.Show(0);
                    }
                    else
                    {
                        item.Hide(0);
                    }
                }
                return true;
            }
            else if (action.StartsWith("select "))
            {
                // Focus moves from the selected item to the named one, which remembers the
                // previous focus and is revealed if hidden. This branch falls through to the final
                // return.
                string itemname = action.Substring(7);
                MenuItem item = menu.Items[itemname];
                if (item != null)
                {
                    item.prevFocus = menu.selectedItem;
                    menu.selectedItem.LostFocus();

                    item.GotFocus();
                    menu.selectedItem = item;
                    if (!item.visible)
                    {
                        menu.Show(item);
                    }
                }
            }
            else if (action == "activate")
            {
                // Runs the selected item's select actions through the list form of actionHandler
                // and returns its result.
                return actionHandler(menu, menu.selectedItem, menu.selectedItem.actions_select);
            }
            else if (action.StartsWith("scroll_x "))
            {
                // The parsed amount is shifted left by 8 bits: "scroll_x 3" sets scroll_dx to 768.
                // A value that is not a number makes int.Parse throw out of this method.
                int amount = int.Parse(action.Substring(9));
                sourceItem.scroll_dx = amount << 8;
            }
            else if (action.StartsWith("scroll_y "))
            {
                int amount = int.Parse(action.Substring(9));
                sourceItem.scroll_dy = amount << 8;
            }

            return false;
        }
        //Renders the menu.
        public virtual void BeginDraw(Graphics graphics)
        {
            graphics.Begin();
        }

        public virtual void Draw(Graphics graphics)
        {
            Render(graphics);
        }

        /// <summary>
        /// Draws the stacked menus from oldest to newest, skipping hidden ones, then the current
        /// menu on top, all at the origin with full alpha (255).
        /// </summary>
        public virtual void Render(Graphics graphics)
        {
            //renders the 'held' menu in previousMenus for the dimmed effect.

            int count = previousMenus.Count();
            
            for (int i = 0; i < count; i++)
            {
                Menu menu = previousMenus[i];
                if (menu.visible)
                {
                    menu.Render(graphics, 0.0f, 0.0f, 255);
                }
            }

            if (currentMenu != null)
            {
	            currentMenu.Render(graphics, 0.0f, 0.0f, 255);
            }
            // Drawing clears the dirty flag that processMenu raises.
            IsDirty = false;
        }

        public virtual void EndDraw(Graphics graphics)
        {
            graphics.End();
        }
    }

    //EXTENDED COLLECTION TYPES----
    static class ExtensionMethods
    {
        /// <summary>
        /// Push appends at the end, and Pop removes and returns the last element, so the list's end
        /// is the top of the stack. Pop expects a non-empty list; back() and back(name) check Count
        /// before calling it.
        /// </summary>
        public static void Push<T>(this Noodles.Collections.List<T> theList, T item)
        {
            theList.Add(item);
        }

        public static T Pop<T>(this Noodles.Collections.List<T> theList)
        {
            T ret = theList[theList.Count() - 1];
            theList.RemoveAt(theList.Count() - 1);
            return ret;
        }
    }
}
