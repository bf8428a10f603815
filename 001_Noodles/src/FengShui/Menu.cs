/*
 * Holds a screen of menu items and drives them each frame. Update advances every top-level item
 * and tracks whether the menu is idle or dirty. HandleInput and HandleTouch turn gamepad buttons
 * and touches into focus changes and action strings, which they pass to the owning MenuSystem's
 * actionHandler. Render walks the item tree: RenderContent places each item (rotating it about a
 * rotated parent's centre, applying alignment and clipping), DrawMenuItem draws it by type, and
 * RenderScrollbar adds scroll bars. Items and children are drawn from last to first. Dirty flags
 * raised during Update stay set until the next Render clears them on the menu and on every item.
 */
using System;
using System.Collections.Generic;
using Noodles.Collections;
using Noodles.IO;
using Noodles.Rendering;

namespace Noodles.FengShui {
    public class Menu {
        /// <summary>
        /// Values of state: StartTransitionIn sets 0, StartTransitionOut sets 2, and Update sets 1
        /// on the first frame in which no top-level item reports busy.
        /// </summary>
        public const int STATE_TRANSITION_IN = 0;
        public const int STATE_IDLE = 1;
        public const int STATE_TRANSITION_OUT = 2;

        // Bits of MenuItem.anchor (the "anchor" value of the menu data).
        public const int ANCHOR_TOP = 1;
        public const int ANCHOR_LEFT = 2;
        public const int ANCHOR_BOTTOM = 4;
        public const int ANCHOR_RIGHT = 8;

        /// <summary>
        /// These are the release tests in HandleTouch. Summed travel of 20 or more on either axis,
        /// or a velocity above 100 on either axis (travel divided by touch duration), counts as a
        /// scroll rather than a tap inside a scrolling parent.
        /// </summary>
        public const int SCROLL_AMT_THRESHOLD = 20;
        public const int SCROLL_VELOCITY_THRESHOLD = 100;

        public MenuSystem parent;
        /// <summary>
        /// The item that was under the finger when the current touch was pressed; a release
        /// activates only if it lands on this same item.
        /// </summary>
        public MenuItem initialSelection;
        public MenuItem selectedItem;
        public string name;
        public string title;
        public string text;
        public float prevTouchX, prevTouchY;
        public float touchVelocityX, touchVelocityY;
        /// <summary>
        /// Summed absolute movement per axis since the press, not net displacement: moving 10 right
        /// and then 10 left gives 20.
        /// </summary>
        public float touchDragX, touchDragY;
        public int state;
        public int style;
        public long touchStartTime;
        public long touchDuration;
        // a finger is down on the menu
        public bool isTouched;
        public bool visible;
        public MenuItemCollection Items;
        public Noodles.Collections.Dictionary<string, object> localAssets;

        public Vector2 TouchStart { get; protected set; }
        /// <summary>
        /// Set to true on every press. A release can activate an item only while this is still
        /// true, so clearing it before the release cancels the tap.
        /// </summary>
        public bool HandleCurrentTouch { get; set; }

        /// <summary> The menu has finished any transition sequence. </summary>
        public bool IsIdle {
            get; 
            protected set;
        }

        /// <summary>
        /// The menu items have been altered since last rendered
        /// </summary>
        public bool IsDirty {
            get;
            protected set;
        }

        public int Width { get; set; }
        public int Height { get; set; }

        public int BaseWidth { get; set; }
        public int BaseHeight { get; set; }

        public bool WasUnloaded { get; set; }
        public bool ShouldUnloadContent { get; set; }

        public Menu() {
            init();
        }

        public Menu(MenuSystem parent) {
            this.parent = parent;
            init();
        }

        private void init() {
            visible = false;
            ShouldUnloadContent = false;
            Items = new MenuItemCollection();
            localAssets = new Noodles.Collections.Dictionary<string, object>();
        }

        public virtual void Preload() { }
        public virtual void LoadContent() { }
        public virtual void HasLoaded() { }
        /// <summary>
        /// Runs only under the gamepad control style and only when nothing is selected yet. It
        /// focuses the first focusable item found by walking the top-level items in order, and it
        /// reads parent, so parent must be set.
        /// </summary>
        public virtual void Initialize() {
            if ((parent.ControlStyle & MenuControlStyle.GAMEPAD) != 0) {
                if (selectedItem == null) {
                    for (int i = 0; i < Items.Count; ++i) {
                        var item = Items[i];
                        if (findInitialSelection(item)) {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search. A visible, enabled, focusable item takes the selection and gets
        /// focus; otherwise only the item's first visible child is searched and its result
        /// returned. A false from that subtree ends the search of this item, and the caller moves
        /// on to its next item.
        /// </summary>
        private bool findInitialSelection(MenuItem item) {
            if (item.visible) {
                if (item.enabled && item.allowFocus) {
                    selectedItem = item;
                    selectedItem.GotFocus();
                    return true;
                } else {
                    for (int i = 0; i < item.children.Count; ++i) {
                        var child = item.children[i];
                        if (child.visible) {
                            return findInitialSelection(child);
                        }
                    }
                }
            }
            return false;
        }

        public virtual void Finished() { }

        public virtual MenuItem CreateMenuItem(string name) {
            return new MenuItem(name) { menu = this };
        }

       /// <summary>
       /// Updates the menu by one frame
       /// </summary>
        public virtual void Update(Noodles.Game.GameTime gameTime) {
            // IsIdle is recomputed every frame: it is true unless some top-level item reports busy
            // after its update.
            IsIdle = true;
            for (int i = 0; i < Items.Count; i++) {
                Items[i].Update(gameTime);
                if (Items[i].IsBusy()) {
                    IsIdle = false;
                }
                // OR-ing keeps IsDirty true across frames until Render resets it.
                IsDirty |= Items[i].IsDirty;
            }
            // state only moves to idle here; Update never sets it back to a transition state.
            if (IsIdle) {
                state = STATE_IDLE;
            }
        }

        /// <summary>
        /// Buttons are checked in the order A, B, X, Y, and only the first one pressed this frame
        /// is dispatched, with the selected item's action list for that button. Nothing happens
        /// when there is no selection.
        /// </summary>
        public virtual bool HandleInput(Noodles.Game.GameTime gameTime, Noodles.Input.GamePadDevice gamepad) {
            if (selectedItem != null) {
                if (gamepad.WasPressed(Noodles.Input.GamePadDevice.Buttons.A)) {
                    return parent.actionHandler(this, selectedItem, selectedItem.actions_A);
                } else if (gamepad.WasPressed(Noodles.Input.GamePadDevice.Buttons.B)) {
                    return parent.actionHandler(this, selectedItem, selectedItem.actions_B);
                } else if (gamepad.WasPressed(Noodles.Input.GamePadDevice.Buttons.X)) {
                    return parent.actionHandler(this, selectedItem, selectedItem.actions_X);
                } else if (gamepad.WasPressed(Noodles.Input.GamePadDevice.Buttons.Y)) {
                    return parent.actionHandler(this, selectedItem, selectedItem.actions_Y);
                }
            }
            return false;
        }

        public virtual bool HandleTouch(Noodles.Game.GameTime gameTime, Noodles.Input.TouchLocation touch) {
            // A press resets the tracking values, a move adds travel and updates the elapsed time,
            // and a release turns travel into velocity; Math.Max avoids dividing by zero. Example:
            // 300 units of X travel over a duration of 2 gives a velocity of 150, which is above
            // the flick threshold.
            switch (touch.State) {
                case Noodles.Input.TouchState.Pressed:
                    isTouched = true;
                    prevTouchX = touch.X;
                    prevTouchY = touch.Y;
                    TouchStart = new Vector2() {
                        X = touch.X,
                        Y = touch.Y
                    };
                    touchStartTime = touch.Time;
                    touchDuration = 0;
                    touchDragX = 0;
                    touchDragY = 0;
                    HandleCurrentTouch = true;
                    break;
                case Noodles.Input.TouchState.Moved:
                    touchDragX += Math.Abs(touch.X - prevTouchX);
                    touchDragY += Math.Abs(touch.Y - prevTouchY);
                    touchDuration = touch.Time - touchStartTime;
                    prevTouchX = touch.X;
                    prevTouchY = touch.Y;
                    break;
                case Noodles.Input.TouchState.Released:
                    isTouched = false;
                    touchVelocityX = touchDragX / Math.Max(touchDuration, 1L);
                    touchVelocityY = touchDragY / Math.Max(touchDuration, 1L);
                    touchDuration = 0;
                    break;
            }

            // Hit-testing runs again for every touch state, so the selection follows the finger.
            // The first enabled, visible, non-transparent top-level item whose HandleTouch returns
            // a hit wins.
            MenuItem prevSelected = selectedItem;
            selectedItem = null;
            bool handled = false;
            for (int i = 0; i < Items.Count; i++) {
                MenuItem menuItem = Items[i];
                if (menuItem.enabled && menuItem.visible && menuItem.alpha > 0) {
                    MenuItem hit = menuItem.HandleTouch(touch, 0, 0);
                    if (hit != null) {
                        selectedItem = hit;
                        break;
                    }
                }
            }

            if (touch.State == Noodles.Input.TouchState.Pressed) {
                initialSelection = selectedItem;
            }

            // This holds whenever either the old or the new selection exists, so even an unchanged
            // selection gets LostFocus followed by GotFocus.
            if (selectedItem == null && prevSelected != null || prevSelected == null && selectedItem != null || selectedItem != null && prevSelected != null) {
                if (prevSelected != null) {
                    prevSelected.LostFocus();
                }
                if (selectedItem != null) {
                    selectedItem.GotFocus();
                }
            }

            // A tap activates only when all of these hold: the release hits the item that was
            // pressed, the touch is still being handled, and the item is not moving, busy or fully
            // transparent. Inside a scrolling parent, the finger must also not have dragged 20 or
            // more or flicked faster than 100 on either axis. Example: 25 units of drag in a
            // scrolling list scrolls without activating.
            if (touch.State == Noodles.Input.TouchState.Released && selectedItem != null) {
                // The item loses focus on release but stays as selectedItem.
                selectedItem.LostFocus();
                if (selectedItem == initialSelection) {
                    bool dragged = touchDragX >= SCROLL_AMT_THRESHOLD || touchDragY >= SCROLL_AMT_THRESHOLD;
                    bool flicked = touchVelocityX > SCROLL_VELOCITY_THRESHOLD || touchVelocityY > SCROLL_VELOCITY_THRESHOLD;
                    if (HandleCurrentTouch) {
                        if (!selectedItem.isMoving && selectedItem.alpha > 0) {
                            if (!selectedItem.IsBusy()) {
                                if (!selectedItem.HasScrollingParent() || (!dragged && !flicked)) {
                                    handled = parent.actionHandler(this, selectedItem, selectedItem.actions_select);
                                    ItemWasActivated(selectedItem);
                                }
                            }
                        }
                    }
                }
            }

            // A hit on a focusable item reports the touch as handled even when no action ran.
            if (selectedItem != null && selectedItem.allowFocus) {
                handled = true;
            }
            return handled;
        }

        public virtual void ItemWasActivated(MenuItem item) { }

        /// <summary>
        /// Handles only the show, hide and hideall commands and returns true for any of these
        /// prefixes, even when the name is unknown. Every other action returns false, so subclasses
        /// can handle their own.
        /// </summary>
        public virtual bool HandleAction(MenuItem item, string action) {
            // Each substring length equals its prefix length. "hideall x" does not match "hide ",
            // because its fifth character is 'a'. Names that are not top-level items are ignored.
            if (action.StartsWith("show ")) {
                Show(action.Substring(5));
                return true;
            } else if (action.StartsWith("hide ")) {
                Hide(action.Substring(5));
                return true;
            } else if (action.StartsWith("hideall ")) {
                HideChildren(action.Substring(8));
                return true;
            }
            return false;
        }

        public void Show(string itemName) {
            if (Items.ContainsKey(itemName)) {
                Show(Items[itemName]);
            }
        }

        public void Show(MenuItem item) {
            item.Show(0);
        }

        public void Hide(string itemName) {
            if (Items.ContainsKey(itemName)) {
                Hide(Items[itemName]);
            }
        }

        /// <summary>
        /// If the hidden item has focus and remembers a previously focused item, focus and the
        /// selection move back to that item before the hide.
        /// </summary>
        public void Hide(MenuItem item) {
            if (item.hasFocus && item.prevFocus != null) {
                item.prevFocus.GotFocus();
                selectedItem = item.prevFocus;
            }
            item.Hide(0);
        }

        public void Activate(MenuItem item) {
            // Only the item's nav_select string is dispatched, and only through this menu's
            // HandleAction, not through the MenuSystem action handler.
            HandleAction(item, item.nav_select);
        }

        public void HideChildren(string name) {
            if (Items.ContainsKey(name)) {
                Items[name].HideChildren(0);
            }
        }

        /// <summary>
        /// Only visible top-level items are started; hidden ones keep their current state.
        /// </summary>
        public void StartTransitionIn() {
            state = STATE_TRANSITION_IN;
            for (int i = 0; i < Items.Count; ++i) {
                if (Items[i].visible) {
                    Items[i].StartTransitionIn(0);
                }
            }
        }

        public void StartTransitionOut() {
            state = STATE_TRANSITION_OUT;
            for (int i = 0; i < Items.Count; ++i) {
                if (Items[i].visible) {
                    Items[i].StartTransitionOut(0);
                }
            }
        }

        public virtual void Render(Graphics graphics, float offset_x, float offset_y, int alpha) {
            // Clearing IsDirty before drawing pairs with the OR-ing in Update, so the flag reports
            // changes made since this render.
            IsDirty = false;
            // Reverse order means the first item is drawn last, over the others.
            for (int i = (Items.Count - 1); i >= 0; i--) {
                MenuItem item = Items[i];
                if (item.visible) {
                    RenderContent(graphics, item, offset_x, offset_y, alpha);
                }
                // Dirty flags are reset on the whole subtree, even for items that are not drawn.
                ResetDirty(item);
            }
        }

        private void ResetDirty(MenuItem item) {
            item.IsDirty = false;
            for (int i = 0; i < item.children.Count; i++) {
                MenuItem child = item.children[i];
                ResetDirty(child);
            }
        }

        public virtual void RenderContent(Graphics graphics, MenuItem item, float offset_x, float offset_y, int alpha) {
            // An item is skipped, along with all its children, unless its control_style shares a
            // bit with the MenuSystem's current control style.
            if ((item.control_style & parent.ControlStyle) == 0) {
                return;
            }

            float draw_x = item.dx + offset_x;
            float draw_y = item.dy + offset_y;

            // Alpha runs from 0 to 255 and is multiplied down the tree. Example: parent alpha 128
            // and item alpha 128 give 128*128/255 = 64; a negative item alpha counts as 0.
            int drawAlpha = alpha * Math.Max(item.alpha, 0) / 255;
            float drawScale = 1;
            float drawMatrixRotation = item.rotation + item.rotation_dx;

            // When the parent is rotated, the item's position is rotated about the parent's centre
            // by converting it to polar form. Example: a 100 by 100 parent rotated 90 degrees with
            // the item at (50, 0) gives relative (0, -50) at angle -90 degrees; adding 90 gives
            // angle 0 at radius 50, so the item is placed at (100, 50).
            if (item.parent != null && item.parent.rotation + item.parent.rotation_dx != 0.0f) {
                float menuX = item.parent.getWidth() / 2;
                float menuY = item.parent.getHeight() / 2;
                float menuRotation = item.parent.rotation + item.parent.rotation_dx;
                float menuRotationRadians = menuRotation * 2 * Math.PI / 360.0f;
                float x = item.x - menuX;
                float y = item.y - menuY;
                double theta = Math.Atan2(y, x);
                double rho = Math.Sqrt(x * x + y * y);
                draw_x += (float) (menuX + rho * Math.Cos(theta + menuRotationRadians));
                draw_y += (float) (menuY + rho * Math.Sin(theta + menuRotationRadians));
            } else {
                draw_x += item.x;
                draw_y += item.y;
            }

            // Horizontal centring takes precedence over right alignment; they shift the draw point
            // left by half the item's width or by its full width.
            if ((item.alignment & Alignment.HCENTER) != 0) {
                draw_x -= item.getWidth() / 2;
            } else if ((item.alignment & Alignment.RIGHT) != 0) {
                draw_x -= item.getWidth();
            }

            if ((item.alignment & Alignment.VCENTER) != 0) {
                draw_y -= item.getHeight() / 2;
            } else if ((item.alignment & Alignment.BOTTOM) != 0) {
                draw_y -= item.getHeight();
            }

            Rectangle oldClip = graphics.GetClip();

            // Tiling repeats the item over its own bounds at steps of its content size, clipped to
            // the intersection with the current clip. Example: width 100 with content width 40
            // draws columns at 0, 40 and 80. Nothing is drawn if the intersection is empty.
            if (item.tile) {
                Rectangle menuItemBounds = new Rectangle(item.getX(), item.getY(), item.getWidth(), item.getHeight());
                Rectangle clippedBounds = Rectangle.Intersect(oldClip, menuItemBounds);
                if (clippedBounds.Width != 0 && clippedBounds.Height != 0) {
                    graphics.SetClip(clippedBounds);
                    float offsetX = menuItemBounds.X - clippedBounds.X;
                    float offsetY = menuItemBounds.Y - clippedBounds.Y;
                    for (int y = 0; y < item.getHeight(); y += item.contentSizeHeight) {
                        for (int x = 0; x < item.getWidth(); x += item.contentSizeWidth) {
                            DrawMenuItem(graphics, item, offsetX + x, offsetY + y, drawAlpha / 255.0f, drawScale, drawMatrixRotation);
                        }
                    }
                }
            } else {
                DrawMenuItem(graphics, item, draw_x, draw_y, drawAlpha / 255.0f, drawScale, drawMatrixRotation);
            }

            if (item.children.Count > 0) {
                for (int i = item.children.Count - 1; i >= 0; i--) {
                    // The clip is restored before each child so that a masked item's clip set for
                    // the previous child does not carry over.
                    graphics.SetClip(oldClip);
                    MenuItem child = item.children[i];
                    if (child.visible) {
                        // The parent's scroll offset moves every child and is truncated to whole
                        // units.
                        float childOffsetX = (int) item.scroll_x;
                        float childOffsetY = (int) item.scroll_y;

                        float x = draw_x;
                        float y = draw_y;

                        // A masked item clips its children to its own bounds; if those bounds fall
                        // wholly outside the current clip, the child is skipped.
                        if (item.mask) {
                            Rectangle bounds = new Rectangle(item.getX(), item.getY(), item .getWidth(), item.getHeight());
                            Rectangle oldClipBounds = Rectangle.Intersect(oldClip, bounds);
                            if (oldClipBounds.Width == 0 || oldClipBounds.Height == 0) {
                                continue;
                            }
                            graphics.SetClip(oldClipBounds);
                            x = bounds.X - oldClipBounds.X;
                            y = bounds.Y - oldClipBounds.Y;
                        }

                        RenderContent(graphics, child, x + childOffsetX, y + childOffsetY, drawAlpha);
                    }
                }
                graphics.SetClip(oldClip);
            }

            // A scroll bar appears only on scrolling items whose content is larger than the item
            // on at least one axis.
            if (item.scrolling && (item.contentSizeWidth > item.getWidth() || item.contentSizeHeight > item.getHeight()) ){
                RenderScrollbar(graphics, item, draw_x, draw_y, drawAlpha);
            }
        }

        public virtual void DrawMenuItem(Graphics graphics, MenuItem item, float x, float y, float alpha, float scale, float rotation) {
            // An item named fillrect is always drawn as a solid rectangle in its colour, whatever
            // its type.
            if (item.name.Equals("fillrect")) {
                graphics.FillRect(x, y, item.getWidth(), item.getHeight(), new Color(item.color, alpha));
                return;
            }
            Color drawColor = new Color(item.color, alpha);
            switch (item.type) {
                case MenuItemType.TYPE_IMAGE: {
                    // The full image is used unless imageSrcRect has a nonzero width and height.
                    Rectangle srcRect = item.image.Bounds();
                    if (item.imageSrcRect.Width != 0 && item.imageSrcRect.Height != 0) {
                        srcRect = item.imageSrcRect;
                    }
                    // A stretched image fills the item's box. Otherwise the image keeps its size
                    // and is drawn about its centre, with the position moved by the pivot so its
                    // top-left corner stays at (x, y).
                    if (item.stretch) {
                        graphics.DrawRegion(item.image, new Rectangle((int) x, (int) y, item.getWidth(), item.getHeight()), srcRect, drawColor, Math.ToRadians(rotation), Vector2.Zero, TransformType.None, Vector2.Zero);
                    } else {
                        // uses the pivot point for default scaling
                        int pivotX = item.image.GetWidth() / 2;
                        int pivotY = item.image.GetHeight() / 2;
                        Vector2 pivot = new Vector2(pivotX, pivotY);
                        graphics.DrawRegion(item.image, new Vector2(x + pivotX, y + pivotY), srcRect, drawColor, Math.ToRadians(rotation), pivot, scale, TransformType.None, pivot);
                    }
                    break;
                }

                case MenuItemType.TYPE_PACKED:
                case MenuItemType.TYPE_BUTTON: {
                    float scaleX = 1;
                    float scaleY = 1;
                    // Stretch scales the frame to the placement size on each axis.
                    if (item.stretch) {
                        scaleX = item.placement_width / item.pack.GetFrameWidth();
                        scaleY = item.placement_height / item.pack.GetFrameHeight();
                    }

                    int pivotX = (int) (item.pack.GetWidth(item.animation, item.frame) / 2.0f);
                    int pivotY = (int) (item.pack.GetHeight(item.animation, item.frame) / 2.0f);

                    graphics.DrawPackedImage(item.pack, x, y, item.frame, item.animation, drawColor, Math.ToRadians(rotation), pivotX, pivotY, scaleX, scaleY, TransformType.None, 0, 0);
                    break;
                }

                case MenuItemType.TYPE_TEXT:
                case MenuItemType.TYPE_MARQUEE_TEXT:
                    graphics.DrawString(item.font, item.text, x, y, drawColor, 0, 0);
                break;

                case MenuItemType.TYPE_WRAPPED_TEXT:
                    float currentY = y;
                    // Each wrapped line is a slice of text given by its offset and length, drawn
                    // one font height below the previous line.
                    for (int i = 0; i < item._wrapped_text.Length; i++) {
                        int currentLength = item._wrapped_text[i].Length;
                        int currentOffset = item._wrapped_text[i].Offset;
                        graphics.DrawString(item.font, item.text.Substring(currentOffset, currentLength), x, currentY, drawColor, 0, 0);
                        currentY += item.font.GetHeight();
                    }
                    break;
            }
        }

        /// <summary>
        /// The horizontal bar is an 8-unit-high track just below the item, inset 2 at each end; the
        /// vertical bar is an 8-unit-wide track on the item's right edge. The thumb length is the
        /// visible fraction of the track, and its position follows the negated scroll offset.
        /// Example: width 100 and content 200 give a track of 96 and a thumb of 100*96/200 = 48;
        /// scroll_x -50 out of a maximum of 100 puts the thumb 48*50/100 = 24 from the track start.
        /// </summary>
        public virtual void RenderScrollbar(Graphics graphics, MenuItem item, float offset_x, float offset_y, int alpha) {
            float alphaf = alpha / 255.0f;
            Color barColor = new Color(Color.White, alphaf * 0.5f);
            if (item.contentSizeWidth > item.placement_width) {
                int sx = (int) (offset_x + 2);
                int sy = (int) (offset_y + item.getHeight());
                int ey = sy + 8;
                int ex = sx + item.getWidth() - 4;
                int widthPixels = ex - sx;
                int heightPixels = ey - sy;
                int scrollBarPixels = item.getWidth() * widthPixels / item.contentSizeWidth;
                int maxScrollX = item.contentSizeWidth - item.getWidth();
                int itemScrollX = (int) (item.scroll_x) * -1;
                int scrollBarX = sx + ((widthPixels - scrollBarPixels) * itemScrollX / maxScrollX);
                // The thumb is clipped to the track at both ends, shrinking rather than running
                // past it.
                if (scrollBarX < sx) {
                    scrollBarPixels -= (sx - scrollBarX);
                    scrollBarX = sx;
                }
                if ((scrollBarX + scrollBarPixels) >= ex) {
                    scrollBarPixels -= (scrollBarX + scrollBarPixels - ex);
                }
                if (scrollBarPixels > 0) {
                    graphics.FillRect(scrollBarX, sy, scrollBarPixels, heightPixels + 1, barColor);
                }
                graphics.FillRect(sx, sy, widthPixels + 1, 1, barColor); // top line
                graphics.FillRect(sx, ey, widthPixels + 1, 1, barColor); // bottom line
                graphics.FillRect(sx, sy, 1, heightPixels + 1, barColor); // left line
                graphics.FillRect(ex, sy, 1, heightPixels + 1, barColor); // right line
            }
            if (item.contentSizeHeight > item.placement_height) {
                int sx = (int) (offset_x + item.getWidth());
                int sy = (int) offset_y;
                int ey = sy + item.getHeight();
                int ex = sx + 8;
                int widthPixels = ex - sx;
                int heightPixels = ey - sy;
                int scrollBarPixels = item.getHeight() * heightPixels / item.contentSizeHeight;
                int maxScrollY = item.contentSizeHeight - item.getHeight();
                int itemScrollY = (int) (item.scroll_y) * -1;
                int scrollBarY = sy + ((heightPixels - scrollBarPixels) * itemScrollY / maxScrollY);
                if (scrollBarY < sy) {
                    scrollBarPixels -= (sy - scrollBarY);
                    scrollBarY = sy;
                }
                if ((scrollBarY + scrollBarPixels) >= ey) {
                    scrollBarPixels -= (scrollBarY + scrollBarPixels - ey);
                }
                if (scrollBarPixels > 0) {
                    graphics.FillRect(sx, scrollBarY, widthPixels + 1, scrollBarPixels, barColor);
                }
                graphics.FillRect(sx, sy, widthPixels + 1, 1, barColor); // top line
                graphics.FillRect(sx, ey, widthPixels + 1, 1, barColor); // bottom line
                graphics.FillRect(sx, sy, 1, heightPixels + 1, barColor); // left line
                graphics.FillRect(ex, sy, 1, heightPixels + 1, barColor); // right line
            }
        }
    }
}
