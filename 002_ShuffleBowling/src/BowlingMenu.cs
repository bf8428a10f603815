/*
 * A menu for the bowling game that builds its items as BowlingMenuItem, re-colors them once the
 * base menu has initialized, and adds bowling behavior on top of the base menu. After loading, the
 * "about" menu fills in its version text and re-lays itself out. Non-empty actions play a button
 * sound, and a touch release clears the selection. The back key returns to the previous menu from
 * anywhere except "mainmenu".
 */
using System;
using System.Windows;
using Noodles;
using Noodles.FengShui;
using Noodles.Rendering;
using Noodles.Audio;
using Noodles.Input;
using Noodles.Game;
using ShuffleBowling.Menu;

namespace ShuffleBowling
{
    //Our game's menus should extend the basic Noodles.FengShui.Menu
    //MenuItem is subclassed similarly
    
    public class BowlingMenu : Noodles.FengShui.Menu
    {
		public bool IsAdEnabled;

		public BowlingMenu(BowlingMenuSystem parent) : base(parent)
        {
			IsAdEnabled = true;
        }

		public override void Initialize()
		{
			base.Initialize();
			RefreshColor();
		}

        //This will refresh the color of all the buttons, needed when anything changes the color scheme and expects all menu items to update automatically.
        public void RefreshColor()
        {
			// Each item is cast to BowlingMenuItem, which holds as long as items come from
			// CreateMenuItem; any other item type would throw InvalidCastException here.
			for(int k=0; k<Items.Count; ++k)
			{
                ((BowlingMenuItem)Items[k]).RefreshColor();
			}
        }

        public override void HasLoaded()
        {
            base.HasLoaded();
            if(name.Equals("about"))
            {
				// Looks up the localized text by the item's text key and substitutes the
				// application version into it.
				Items["text"].text = BowlingShell.Substitute(BowlingShell.Text[Items["text"].text_key], BowlingShell.ApplicationVersion);
                // Order matters: the text is measured, then the textbox, so that contentSizeHeight
                // reflects the new text. The logos are placed 12 units below that content, and the
                // textbox is measured again so its size includes them.
                Items["text"].Measure();
                Items["textbox"].Measure();
                Items["logos"].y = Items["textbox"].contentSizeHeight + 12;
                Items["textbox"].Measure();
            }
        }

        public virtual void UpdateScene(GameTime gameTime)
        {
            BowlingMenuSystem parent = (BowlingMenuSystem)this.parent;
            // The parent's camera is reset to the stored position and aimed at (0,10,0) on every
            // call.
            parent.Camera.Position = parent.CameraPosition;
            parent.Camera.Target = new Vector3(0,10,0);
        }
        
        public override MenuItem CreateMenuItem(string name)
        {
            MenuItem item = new BowlingMenuItem(name);
            item.menu = this;
            return item;
        }
        
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public virtual bool HandleBackKey()
        {
            // Returning false on the main menu leaves the back key for the caller to handle.
            if (!name.Equals("mainmenu"))
            {
                parent.back();
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool HandleAction(MenuItem item, string action)
        {
            // Only items with a non-empty action produce the click sound.
            if (action.Length > 0)
                BowlingShell.PlaySound("button",1);
            return base.HandleAction(item, action);
        }

        public override bool HandleTouch(GameTime gameTime, TouchLocation touch)
        {
            bool b = base.HandleTouch(gameTime, touch);
            // Clearing the selection on release stops an item from staying selected after the
            // finger lifts.
            if (touch.State == TouchState.Released)
                selectedItem = null;
            return b;
        }

        public override void Render(Graphics graphics, float offset_x, float offset_y, int alpha)
        {
            base.Render(graphics, offset_x, offset_y, alpha);
        }

        public override void RenderScrollbar(Graphics graphics, MenuItem item, float offset_x, float offset_y, int alpha)
        {
            base.RenderScrollbar(graphics, item, offset_x, offset_y, alpha);
        }

        public override void DrawMenuItem(Graphics graphics, MenuItem item, float x, float y, float alpha, float scale, float rotation)
        {
            base.DrawMenuItem(graphics, item, x, y, alpha, scale, rotation);
        }
    }
}
