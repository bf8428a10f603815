/*
 * Runs the shop screen. Choosing a category rebuilds a scrolling list from the shell's store data.
 * Selecting an entry previews it on the scene and labels the action button Purchase or Equip.
 * Equipping or buying writes to persistent settings: ownership is a boolean setting named by the
 * item's key, the equipped item is a string setting with one key per category, and cash is an
 * integer. m_currentItem holds the selected list entry, whose Tag carries its ShopItem.
 * RefreshItems redraws every entry's status and highlight after each change. Pressing back past
 * the dialogs reports the equipped set to analytics and refreshes the environment.
 */
#region Using Statements

using Microsoft.Advertising.Mobile.Xna;
using Noodles;
using Noodles.FengShui;
using Noodles.Game;
using Noodles.Input;
using Noodles.IO;

#endregion Using Statements

namespace ShuffleBowling.Menu
{
    #region Using Statements

    #endregion Using Statements

    public class ShopMenu : BowlingMenu
    {
        /// <summary>
        /// The icon of the selected category is drawn 50 px left of its placement.
        /// </summary>
        private const int INDENT_AMOUNT = 50;
        /// <summary>
        /// SetCategory reads icon children 0 to 4 and matches the index with the category's enum
        /// value, so the icons must follow the enum order.
        /// </summary>
        private const int NUM_CATEGORIES = 5;

        // menu item references
        private StoreData m_storeData = null;

        /// <summary>
        /// Set by SetCategory. The equip and purchase actions use it to pick which setting key
        /// receives the item.
        /// </summary>
        private ShopCategory m_category;
        /// <summary>
        /// Null until the first "select_item" action. The equip and purchase actions use it without
        /// a null check.
        /// </summary>
        private MenuItem m_currentItem = null;
        private MenuItem m_itemsItem;
        private MenuItem m_iconsItem;
        private MenuItem m_baseItem;
        private MenuItem m_btnItem;

        public ShopMenu(BowlingMenuSystem parent) : base(parent)
        {
        }

        public override void HasLoaded()
        {
            base.HasLoaded();
            m_storeData = BowlingShell.StoreData;
            m_iconsItem = Items["icons"];
            m_itemsItem = Items["items"];
            m_btnItem = Items["btn_item"];
            m_baseItem = m_itemsItem.children["item"];
        }

        public override void Initialize()
        {
            base.Initialize();
            RefreshCash();

           // Places the menu camera at the "cam_shop" node of the environment model each time the
           // shop opens.
           Matrix transform = BowlingShell.Environment.Model.GetNodeMatrix("cam_shop");
           BowlingMenuSystem b = (BowlingMenuSystem)parent;
           b.Camera.SetFromLocator(transform);
        }

        /// <summary>
        /// Back first closes the purchase dialog, then leaves preview and shows the shop UI again.
        /// Only when neither is open does it log the equipped items and go back.
        /// </summary>
        public override bool HandleBackKey()
        {
            if (Items["confirm_ui"].IsShown())
            {
                Items["confirm_ui"].Hide(0);
                return true;
            }
            else if (Items["preview_ui"].IsShown())
            {
                Items["preview_ui"].Hide(0);
                Items["shop_ui"].Show(0);
                return true;
            }

            Analytics.ExitProShop(
                PersistentSettings.GetString("selected_puck"),
                PersistentSettings.GetString("selected_pins"),
                PersistentSettings.GetString("selected_table"),
                PersistentSettings.GetString("selected_frame")
                );

            BowlingShell.RefreshEnvironment();
            return base.HandleBackKey();
        }

        /// <summary>
        /// An empty override, so this menu does nothing in UpdateScene.
        /// </summary>
        public override void UpdateScene(GameTime gameTime)
        {
        }

        // shows how much money the player has
        private void RefreshCash()
        {
            int cash = PersistentSettings.GetInt("cash");
            Items["cash"].text = "$" + cash;
            Items["cash"].Measure();
        }

        private void SetCategory(ShopCategory category)
        {
            // Refreshing the environment first drops any preview theme left from the previous
            // category.
            BowlingShell.RefreshEnvironment();
            
            m_btnItem.Hide(0);

            int delay = 0;

            // indent the icon
            m_category = category;
            int id = (int)category;
            for (int i = 0; i < NUM_CATEGORIES; i++)
            {
                MenuItem next = m_iconsItem.children[i];
                // For example, Tables as id 2 moves the third icon to placement_x − 50 and leaves
                // the others at placement_x.
                next.x = (id == i) 
                    ? next.placement_x - INDENT_AMOUNT 
                    : next.placement_x;
            }

            // hide the categories, waiting for them if they're showing
            if (Items["categories"].IsShown())
            {
                // If the category panel is showing, the item list waits 400 before appearing,
                // which gives the panel time to hide.
                delay = 400;
            }
            Items["categories"].Hide(0);

            // set the text
            switch(category)
            {
                case ShopCategory.Pucks:
                    m_itemsItem.children["title"].text = BowlingShell.Text["SHOP_PUCKS"];
                    break;
                case ShopCategory.Pins:
                    m_itemsItem.children["title"].text = BowlingShell.Text["SHOP_PINS"];
                    break;
                case ShopCategory.Tables:
                    m_itemsItem.children["title"].text = BowlingShell.Text["SHOP_TABLES"];
                    break;
                case ShopCategory.Frames:
                    m_itemsItem.children["title"].text = BowlingShell.Text["SHOP_FRAMES"];
                    break;
                case ShopCategory.Miscellaneous:
                    m_itemsItem.children["title"].text = BowlingShell.Text["SHOP_MISC"];
                    break;
            }

            // clone all of the pucks
            MenuItem scrollbox = m_itemsItem.children["scrollbox"];
            MenuItem baseItem = scrollbox.children["item"];

            // clear existing children, keep the base item
            while(scrollbox.children.Count > 1)
            {
                scrollbox.children.RemoveAt(scrollbox.children.Count - 1);
            }

            // spawn new clones of the selected category
            ShopCategoryItem shopItems = m_storeData.FindCategory(category);
            // Offsets start at 4 and grow by each clone's height plus 12. Clones 60 tall land 4,
            // 76 and 148 below the template's y.
            for (int i = 0, y = 4; i < shopItems.Items.Count; i++)
            {
                MenuItem nextPuck = baseItem.Clone(this);
                SetShopItem(nextPuck, shopItems.Items[i], category);
                nextPuck.y = nextPuck.y + y;
                y += nextPuck.getHeight() + 12;
                scrollbox.children.Add(nextPuck);
            }

            // animate
            m_itemsItem.Prepare();
            m_itemsItem.Show(delay);
        }

        /// <summary>
        /// Maps a category to the settings key for its equipped item. Miscellaneous has no case and
        /// falls through to the final return.
        /// </summary>
        private string getKeyForCategory(ShopCategory category)
        {
            switch(category)
            {
                case ShopCategory.Pucks:
                    return "selected_puck";
                case ShopCategory.Pins:
                    return "selected_pins";
                case ShopCategory.Tables:
                    return "selected_table";
                case ShopCategory.Frames:
                    return "selected_frame";
            }

            return "";
        }

        /// <summary>
        /// Only entries tagged with a ShopItem are redrawn. Entries never passed through
        /// SetShopItem are skipped.
        /// </summary>
        private void RefreshItems()
        {
            // get the scrollbox
            MenuItem scrollbox = m_itemsItem.children["scrollbox"];

            // refresh existing items
            for (int i = 0; i < scrollbox.children.Count; i++)
            {
                MenuItem item = scrollbox.children[i];

                // refresh this child if it's a shop item
                if (item.Tag != null && item.Tag is ShopItem)
                {
                    SetShopItem(item, (ShopItem)item.Tag, m_category);
                }
            }
        }

        // update shop item with color/status
        private void SetShopItem(MenuItem item, ShopItem data, ShopCategory category)
        {
            // set the data as a tag for use later
            item.Tag = data;
            item.visible = true;
            
            // set the name
            item.children["name"].text = BowlingShell.Text[data.Key];

            // find out if this is the selected item
            bool isSelected = false;
            // Miscellaneous has no equipped key, so its items never show as selected.
            switch (category)
            {
                case ShopCategory.Pucks:
                    isSelected = PersistentSettings.GetString("selected_puck").Equals(data.Key);
                    break;
                case ShopCategory.Pins:
                    isSelected = PersistentSettings.GetString("selected_pins").Equals(data.Key);
                    break;
                case ShopCategory.Tables:
                    isSelected = PersistentSettings.GetString("selected_table").Equals(data.Key);
                    break;
                case ShopCategory.Frames:
                    isSelected = PersistentSettings.GetString("selected_frame").Equals(data.Key);
                    break;
                default:
                    break;
            }

            // find out if this item is highlighted
            item.children["highlight"].visible = 
                m_currentItem != null 
             && ((ShopItem)m_currentItem.Tag).Key.Equals(data.Key);

            // update the state and price
            Color colorNotOwned = new Color(0.7f, 0.7f, 0.7f);

            // set the name color for purchased items and items to be purchased
            if (data.Value > 0 && !PersistentSettings.GetBool(data.Key))
            {
                item.children["status"].text = BowlingShell.Text["SHOP_LOCKED"] +
                    " $" + data.Value.ToString();
                item.children["status"].color = colorNotOwned;
                item.children["name"].color = colorNotOwned;
            }
            else
            {
                if (isSelected)
                {
                    item.children["status"].text = BowlingShell.Text["SHOP_SELECTED"];
                }
                else
                {
                    item.children["status"].text = BowlingShell.Text["SHOP_OWNED"];
                }
                // The "selected" marker is set only here. A locked entry keeps whatever visibility
                // it had before.
                item.children["selected"].visible = isSelected;
                item.children["status"].color = Color.White;
                item.children["name"].color = Color.White;
            }

            item.Prepare();
        }

        /// <summary>
        /// Does nothing and returns false if the cash is short or the item is already owned.
        /// Otherwise it marks the item owned, equips it, and deducts the price (500 cash minus a
        /// 300 price stores 200). It then saves, redraws, and grants achievements.
        /// </summary>
        private bool PurchaseItem(ShopItem item)
        {
            int cash = PersistentSettings.GetInt("cash");

            // check if player has enough money, and they can buy it
            if (cash >= item.Value &&
                !PersistentSettings.GetBool(item.Key))
            {
                Analytics.PurchaseItem(item.Key);

                // mark item as purchased
                PersistentSettings.SetBool(item.Key, true);

                // equip the item
                PersistentSettings.SetString(getKeyForCategory(m_category), item.Key);

                // deduct amount from cash
                cash -= item.Value;
                PersistentSettings.SetInt32("cash", cash);
                PersistentSettings.Syncronize();

                // refresh item display, and cash count
                RefreshCash();
                RefreshItems();

                // This achievement is awarded on every successful purchase.
                BowlingShell.AwardAchievement("payday");

                // check if "shop'o holic" was awarded
                bool hasPurchasedEverything = true;
                // Checks every category and stops at the first priced item that is not owned. The
                // second achievement is awarded only if no such item exists.
                for (int i = 0; i < m_storeData.Categories.Count; i++)
                {
                    for (int j = 0; j < m_storeData.Categories[i].Items.Count; j++)
                    {
                        ShopItem shopItem = m_storeData.Categories[i].Items[j];

                        if (shopItem.Value > 0 && !PersistentSettings.GetBool(shopItem.Key))
                        {
                            hasPurchasedEverything = false;
                            break;
                        }
                    }

                    if (!hasPurchasedEverything)
                    {
                        break;
                    }
                }

                if (hasPurchasedEverything)
                {
                    BowlingShell.AwardAchievement("shop_o_holic");
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        // handle an item being selected
        public override bool HandleAction(MenuItem item, string action)
        {
            bool result = base.HandleAction(item, action);

            switch(action)
            {
                // show the buy screen
                case "select_item":
                    // set the item with cycle button
                    ShopItem data = (ShopItem)item.Tag;
                    
                    // select the item
                    m_currentItem = item;
                    m_currentItem.Tag = data;

                    // preview the item
                    switch (m_category)
                    {
                        case ShopCategory.Pucks:
                            BowlingShell.ApplyThemeToPuck(data.Key);
                            break;
                        case ShopCategory.Pins:
                            BowlingShell.ApplyThemeToPins(data.Key);
                            break;
                        case ShopCategory.Tables:
                            BowlingShell.ApplyThemeToTable(data.Key);
                            break;
                        case ShopCategory.Frames:
                            BowlingShell.ApplyThemeToFrame(data.Key);
                            break;
                        default:
                            break;
                    }
                    
                    if (data.Value > 0 && !PersistentSettings.GetBool(data.Key))
                    {
                        // display "purchase"
                        m_btnItem.children["text"].text = BowlingShell.Text["BUTTON_PURCHASE"];
                    }
                    else
                    {
                        // show eqiup text
                        m_btnItem.children["text"].text = BowlingShell.Text["BUTTON_EQUIP"];
                    }
                    m_btnItem.children["text"].Measure();
                    m_btnItem.Show(0);

                    RefreshItems();
                    break;
                // equip selected item
                case "equip":
                    // if player has purchased this item, or its free, equip it
                    ShopItem e = m_currentItem.Tag as ShopItem;
                    // Free or owned items are equipped at once. Otherwise the purchase dialog
                    // opens and shows OK alone when cash is short, or Yes and No when the item is
                    // affordable.
                    if (e.Value <= 0 || PersistentSettings.GetBool(e.Key))
                    {
                        // save it into persistent data
                        PersistentSettings.SetString(getKeyForCategory(m_category), e.Key);
                        PersistentSettings.Syncronize();
                        
                        // select the item
                        RefreshItems();
                    }
                    else // prompt to buy
                    {
                        // get the amount of money persistant data has
                        int cash = PersistentSettings.GetInt("cash");
                        MenuItem confirm = Items["confirm_ui"];

                        // hide/show buttons and messages
                        confirm.children["btn_ok"].visible = cash < e.Value;
                        confirm.children["btn_yes"].visible = cash >= e.Value;
                        confirm.children["btn_no"].visible = cash >= e.Value;

                        // set message
                        if (cash >= e.Value)
                        {
                            confirm.children["message"].text = BowlingShell.Text["TXT_PURCHASE_CONFIRM"];
                        }
                        else
                        {
                            confirm.children["message"].text = BowlingShell.Text["TXT_NOMONEY"];
                        }
                        confirm.children["title"].text = BowlingShell.Text[e.Key];
                        confirm.children["price"].text = "$" + e.Value;

                        // popup the "confirm"
                        confirm.Show(0);
                    }
                    break;
                // confirmed purchase
                case "purchase":
                    ShopItem d = (ShopItem)m_currentItem.Tag;
                    // Reached from the dialog's purchase button. On success, the action button
                    // switches to Equip and the selected entry is redrawn as owned.
                    if (PurchaseItem(d))
                    {
                        m_btnItem.children["text"].text = BowlingShell.Text["BUTTON_EQUIP"];
                        SetShopItem(m_currentItem, d, m_category);
                    }
                    break;
                // select the puck category
                case "pucks":
                    SetCategory(ShopCategory.Pucks);
                    break;
                // select the pins category
                case "pins":
                    SetCategory(ShopCategory.Pins);
                    break;
                // select the tables category
                case "tables":
                    SetCategory(ShopCategory.Tables);
                    break;
                // select the frames category
                case "frames":
                    SetCategory(ShopCategory.Frames);
                    break;
                // select the miscellaneous category
                case "misc":
                    SetCategory(ShopCategory.Miscellaneous);
                    break;
                default:
                    break;
            }

            return result;
        }
    }
}
