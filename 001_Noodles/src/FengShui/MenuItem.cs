using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


using Noodles.Game;
using Noodles.Input;
using Noodles.Rendering;
using Noodles.Font;

namespace Noodles.FengShui
{
    public class MenuItem
    {
        /**
         * Name of this menu item that can be used to find this item
         */
        public string name;
        /**
         * Type of this menu item
         */
        public MenuItemType type;

        public MenuControlStyle control_style;

        public MenuItemState state;


        /**The name of the image file that will be loaded for this item */
        public string img_name;
        /**Name of the menu item that will receive focus when navigating up */
        public string nav_up;
        public string nav_right;
        public string nav_down;
        public string nav_left;
        public string nav_select;

        public string nav_A;
        public string nav_B;
        public string nav_X;
        public string nav_Y;


        public string[] actions_select;
        public string[] actions_A;
        public string[] actions_B;
        public string[] actions_X;
        public string[] actions_Y;

        public TransitionStyle trans_in;
        public long trans_in_delay;
        public long trans_in_duration;

        public TransitionStyle trans_out;
        public long trans_out_delay;
        public long trans_out_duration;

        private TransitionEffect currentTransition;
        private long trans_duration;
        private bool trans_updateLocation;
        private long transition_timer; /* in millsecs */

        public AnimationStyle anim_style;

        public int initial_frame; /* Initial starting frame */
        public int initial_animation; /* Initial starting animation */      

        public int frame; /* Current frame */
        public int animation; /* Current animation  */
        public int numFrames; /* Number of animation frames */
        public int numAnimations; /*  Number of animations available  */
        public int anim_delay; /* Delay between animation cycles */
        public int anim_loop_delay; /* Delay between loops */
        public int anim_speed;
        public int anim_loops;
        public int rotation_speed;
        private long anim_time; /* in millsecs */
        private long anim_next_frame; /* in millsecs */

        /* First placement of item on the menu when loaded from a data file */
        public int placement_width;
        /* Second placement of item on the menu when loaded from a data file */
        public int placement_height;
        /* Third placement of item on the menu when loaded from a data file */
        public int placement_x;
        /* Fourth placement of item on the menu when loaded from a data file */
        public int placement_y;

        /* The width of this menu item in pixels */
        public int width;
        /* The height of this menu item in pixels */
        public int height;
        /* The x-axis location of where this menu item will be drawn in pixels */
        public int x;
        /**< The y-axis location of where this menu item will be drawn in pixels */
        public int y;

        /* Alternassed x value used for transitions and animations */
        public int dx;
        /* Alternassed y value used for transitions and animations */
        public int dy;

        /* The alignment of this menu item when it's drawn. Available options
        * ALIGN_LEFT, ALIGN_HCENTER, ALIGN_RIGHT, ALIGN_TOP, ALIGN_BASELINE, ALIGN_BOTTOM, ALIGN_VCENTER */
        public Alignment alignment;
        /* 
         * Menu item corner where x, y values will be anchored
         * when menu item size changes due to changing resolutions.
         */
        public int anchor;


        /* 
         * The depth of this menu item that is used for framebuffer
         * drawing. A higher number will draw this menu item on top
         * of menu items with a lower depth value.
         *
         * Note that this depth is the depth relative to sibling items.
         */
        public int depth;

        /**
         * The maximum width of a line when using MenuItemType::TYPE_WRAPPED_TEXT
         */
        public int WrapWidth;
        /**
         * This items id that can be used to quickly lookup specific menu items.
         * If a name has been set, this too can also be used to quickly lookup this menu item
         */
        public int _id;

        /* The x-axis coord where a transition will begin from */
        public int trans_start_x;
        /* The y-axis coord where a transition will begin from */
        public int trans_start_y;
        /* The x-axis coord where a transition will end to */
        public int trans_end_x;
        /* The y-axis coord where a transition will end to */
        public int trans_end_y;

        /* The amount of a bounce transition effect normalized from a percentage between 0-100, default is 20% */
        public int bounce_amt;

        /* Global rendering alpha value: 0-255 */
        public int alpha;
        /* When a transition effect is occuring, this is the alpha value that the transition will end with */
        public int toAlpha;
        /* When a transition effect is occuring, this is the alpha value that the transition will begin with */
        public int fromAlpha;

        public int text_id;

        public string text
        {
            get
            {
                return _text;
            }
            set
            { 
                _text = value;
                // Cached word-wrap lines are dropped so that Measure() wraps the new text.
                _wrapped_text = null;
            }
        }
        private string _text;
        internal WordWrappingLine[] _wrapped_text;
        public string text_key;

        /* [Internal use] Last touch x position handled by this menu item */
        public float prev_touch_x;
        /* [Internal use] Last touch y position handled by this menu item */
        public float prev_touch_y;

        /* The total width of this menu item measurement */
        public int contentSizeWidth;
        /* The total height of this menu item measurement */
        public int contentSizeHeight;


        public int boundsWidth;
        /* Total height of this menu item and all child menu item bounds */
        public int boundsHeight;

        /* Source rectangle of the underlying image */
        public Rectangle imageSrcRect = new Rectangle();


        /* Initial rotation angle */
        public float initial_rotation;

        /* Rotation value to use when rendering */
        public float rotation;
        /* Rotation delta value to use when rendering */
        public float rotation_dx;
        /* Final rotation value to be reached during an animation */
        private float toAngle;
        /* Starting angle for rotation animations */
        private float fromAngle;
        /* Rotation animation starting point */
        private long rotationStart;
        /* Rotation animation duration */
        private long rotationDuration;

        /* Horizontal scroll value to use when rendering */
        public float scroll_dx;
        /* Vertical scroll value to use when rendering */
        public float scroll_dy;

        /* Horizontal scroll delta value to use when rendering */
        public float scroll_x;
        /* Vertical scroll delta value to use when rendering */
        public float scroll_y;




        /*
         * The deceleration rate is equal to how quickly the scrolling acceration
         * will decay at each animation update. A higher value will stop scrolling sooner
         * than a lower value.
         */
        private const float DECELERATION_RATE = 0.82f;

        /* [Internal use] Current time since the last time update was called in MilliSeconds */
        public long last_update;
        /* [Internal use] Time since last transition began in MilliSeconds */
        public long start_time;

        private long hideDelay;

        /*
         * Delayed animation transition, in MilliSeconds.
         * A delay of -1 will disable the delay and the delay effect has already been used
         * A delay > 0 will postpone the transition
         */
        public long delay = 0; /* MilliSeconds */

        /* Will toggle horizontal scroll direction, horizontal scoll direction is DIR_RIGHT_TO_LEFT or DIR_LEFT_TO_RIGHT */
        public bool toggle;
        /* Indicates if this menu item is currently being transitioned in or out */
        public bool isMoving;
        /* Indicates if this menu item can recieve focus */
        public bool selectable;
        /* Indicates whether the menu item should continuously loop if type is MenuItemType.TYPE_MARQUEE_TEXT */
        public bool marqueeLoop;
        /* Indicates if this menu item is currently animating */
        public bool isAnimating;
        /* Indicates if this menu item is protected */
        public bool isPriceless;

        /* [Internal use] Initial visibility, calculated by looking at this menu items parent, if applicable */
        public bool initialVisibility;
        /* Indicates if this menu item should be drawn or not */
        public bool visible;
        public bool isHidden;

        /* Indicates if this menu item can receive touch input */
        public bool enabled;
        public bool mask;
        /* Indicates if this menu item can scroll, if supported (text lists) */
        public bool scrolling;
        /* Indicates if this menu can gain focus, and be able to send callbacks */
        public bool allowFocus;
        /* Indicates if this menu item has focus */
        public bool hasFocus;

        /* 
         * Indicates if this menu item has children that are currently in a dirty
         * state and need to be updated before this item can be hidden and marked
         * as not in a busy state.
         */
        public bool hasActiveChildren;

        public bool stretch;
        public bool tile;

        public Color color;
        public Color stroke_color;
        public int stroke_width;
        public bool IsDirty { get; set; }

        public long TransitionTimeRemaining
        {
            get
            {
                // The result goes negative once a transition has run past its duration.
                long elapsed = anim_time - start_time;
                return trans_duration - elapsed;
            }
        }

        public Rectangle Bounds
        {
            get
            {
                Rectangle contentSize = getContentSize();
                float left = getX() + dx;
                float top = getY() + dy;
                // contentSize.X and Y are never positive, so bounds extend left and up to cover
                // children at negative offsets.
                left = Math.Min(left + contentSize.X, left);
                top = Math.Min(top + contentSize.Y, top);
                return new Rectangle() { X = left, Y = top, Width = boundsWidth, Height = boundsHeight };
            }
        }

        public MenuItem prevFocus;
        public Image image;
        public FontObject font;
        public PackedImage pack;

        public MenuItem parent;
        public Menu menu;

        /* Array keeping children menu items */
        public MenuItemCollection children;
        public object Tag;



        public MenuItem()
        {
            init();
        }

        public MenuItem(string name)
        {
            this.name = name;
            init();
        }

        private void init()
        {
            children = new MenuItemCollection();
            control_style = MenuControlStyle.ANY;
            color = Color.White;
            depth = 0;
            _id = -1;
            toggle = false;
            nav_select = "";
            text = "";
            enabled = true;
            visible = true;
            isPriceless = false;
            marqueeLoop = true;
            anim_style = AnimationStyle.ANIM_NORMAL;
            isAnimating = false;
            // -1 loops forever. anim_speed is milliseconds per frame.
            anim_loops = -1;
            anim_speed = 40;
            frame = 0;
            animation = 0;
            numFrames = 1;
            numAnimations = 1;
            rotation = 0;
            rotation_dx = 0f;
            rotation_speed = 0;
            dx = 0;
            dy = 0;
            alpha = 255;
            anim_time = 0;
            state = MenuItemState.STATE_IDLE;
            trans_in = TransitionStyle.TRANSITION_NONE;
            trans_out = TransitionStyle.TRANSITION_NONE;
            bounce_amt = 20;
        }

        private string[] generateActions(string source)
        {
            // A null source gives no actions. An empty string gives one empty entry, since Split
            // returns the whole string. Entries are trimmed, and empty pieces between commas stay.
            if (source == null) return new string[]{};

            string[] actions = source.Split(new char[]{','});
            for (int i = 0; i < actions.Length; i++)
                actions[i] = actions[i].Trim();
            return actions;
        }

        public void UpdateActions()
        {
            actions_select = generateActions(nav_select);
        }

        public virtual void SetValue(MenuItemParameter val)
        {
            switch (val.Name)
            {
                case "name":
                    name = val.StringValue;
                    break;
                case "control_style":
                    // The data file's control style index is one below the enum value.
                    control_style = (MenuControlStyle)(val.IntValue + 1);
                    break;
                case "visible":
                    visible = val.BoolValue;
                    break;
                case "enabled":
                    enabled = val.BoolValue;
                    break;
                case "mask":
                    mask = val.BoolValue;
                    break;
                case "allowFocus":
                    allowFocus = val.BoolValue;
                    break;
                case "scrolling":
                    scrolling = val.BoolValue;
                    break;
                case "type":
                    type = (MenuItemType)val.IntValue;
                    break;
                // The "text" entry holds a string id. Display text is assigned through the text
                // property elsewhere.
                case "text":
                    text_id = val.IntValue;
                    break;
                case "text_key":
                    text_key = val.StringValue;
                    break;
                case "trans_in":
                    trans_in = (TransitionStyle)val.IntValue;
                    break;
                case "trans_in_delay":
                    trans_in_delay = val.LongValue;
                    break;
                case "trans_in_duration":
                    trans_in_duration = val.LongValue;
                    break;
                case "trans_out":
                    trans_out = (TransitionStyle)val.IntValue;
                    break;
                case "trans_out_delay":
                    trans_out_delay = val.LongValue;
                    break;
                case "trans_out_duration":
                    trans_out_duration = val.LongValue;
                    break;
                case "bounce":
                    bounce_amt = val.IntValue;
                    break;
                case "initial_frame":
                    initial_frame = val.IntValue;
                    break;
                case "initial_animation":
                    initial_animation = val.IntValue;
                    break;
                case "animating":
                    isAnimating = val.BoolValue;
                    break;
                // "delay" is the animation start delay, not a transition delay.
                case "delay":
                    anim_delay = val.IntValue;
                    break;
                case "loop_delay":
                    anim_loop_delay = val.IntValue;
                    break;
                case "frame_speed":
                    anim_speed = val.IntValue;
                    break;
                case "rotation_speed":
                    rotation_speed = val.IntValue;
                    break;
                case "nav_up":
                    nav_up = val.StringValue;
                    break;
                case "nav_right":
                    nav_right = val.StringValue;
                    break;
                case "nav_down":
                    nav_down = val.StringValue;
                    break;
                case "nav_left":
                    nav_left = val.StringValue;
                    break;
                case "nav_select":
                    nav_select = val.StringValue;
                    // Action lists are rebuilt whenever their source string changes.
                    actions_select = generateActions(nav_select);
                    break;
                case "nav_A":
                    nav_A = val.StringValue;
                    actions_A = generateActions(nav_A);
                    break;
                case "nav_B":
                    nav_B = val.StringValue;
                    actions_B = generateActions(nav_B);
                    break;
                case "nav_X":
                    nav_X = val.StringValue;
                    actions_X = generateActions(nav_X);
                    break;
                case "nav_Y":
                    nav_Y = val.StringValue;
                    actions_Y = generateActions(nav_Y);
                    break;
                // Sizes and positions are also stored as placement values, which Prepare() uses to
                // anchor and scale.
                case "x":
                    x = val.IntValue;
                    placement_x = x;
                    break;
                case "y":
                    y = val.IntValue;
                    placement_y = y;
                    break;
                case "width":
                    width = val.IntValue;
                    placement_width = width;
                    break;
                case "height":
                    height = val.IntValue;
                    placement_height = height;
                    break;
                case "anchor":
                    anchor = val.IntValue;
                    break;
                case "alignment":
                    alignment = (Alignment)val.IntValue;
                    break;
                case "rotation":
                    rotation = val.IntValue;
                    break;
                case "stretch":
                    this.stretch = val.BoolValue;
                    break;
                case "draw_tiled":
                    this.tile = val.BoolValue;
                    break;
                case "protected":
                    isPriceless = val.BoolValue;
                    break;
                case "color":
                    this.color = ParseColor(val.IntValue);
                    break;
                case "image":
                    this.img_name = val.StringValue;
                    break;
            }
        }

        protected Color ParseColor(int argb)
        {
            // The int is packed ARGB, so 0x80FF0000 gives alpha 128, red 255, green 0, blue 0.
            int alpha = (argb >> 24) & 0xFF;
            int red = (argb >> 16) & 0xFF;
            int green = (argb >> 8) & 0xFF;
            int blue = (argb >> 0) & 0xFF;

            return new Color(red, green, blue, alpha);
        }

        public virtual void Reset()
        {
            dx = 0;
            dy = 0;
            alpha = 255;
            rotation_dx = 0f;
            // Visibility goes back to initialVisibility, then the item is prepared again, which
            // prepares the children too.
            visible = initialVisibility;


            for (int i = 0; i < children.Count; i++)
                children[i].Reset();

            Prepare();
        }

        public void Measure()
        {
            for (int i = 0; i < children.Count; i++)
                children[i].Measure();

            contentSizeWidth = 0;
            contentSizeHeight = 0;

            if (image != null)
            {
                contentSizeWidth = image.GetWidth();
                contentSizeHeight = image.GetHeight();
            }

            // A frame of a packed image overrides the image size.
            if (pack != null)
            {
                contentSizeWidth = (int)pack.GetFrameWidth();
                contentSizeHeight = (int)pack.GetFrameHeight();
            }

            WrapWidth = 0;
            if (font != null)
            {
                Vector2 size = Vector2.Zero;

                if (type == MenuItemType.TYPE_WRAPPED_TEXT)
                {
                    // Wrapped text gets the width of the parent, or of this item when top-level,
                    // reduced by the start position. When the parent is 480 wide, a LEFT item at x 40
                    // wraps at 440. An HCENTER item at x 200 also wraps at 440, because 240 - 200 is
                    // taken off.
                    WrapWidth = (parent != null) ? parent.getWidth() : getWidth();

                    if ((this.alignment & Alignment.LEFT) != 0)
                    {
                        WrapWidth -= x;
                    }
                    else if ((alignment & Alignment.HCENTER) != 0)
                    {
                        WrapWidth -= (WrapWidth / 2) - x;
                    }

                    _wrapped_text = WordWrapping.GenerateWordWrappedArray(font, text, 0, text.Length, WrapWidth);
                    size = WordWrapping.CalculateStringSize(font, text, _wrapped_text);
                }
                else
                {
                    size = WordWrapping.CalculateStringSize(font, text);
                }

                width = 0;
                height = 0;
                contentSizeWidth = (int)size.X;
                contentSizeHeight = (int)size.Y;
            }

            boundsWidth = Math.Max(contentSizeWidth, width);
            boundsHeight = Math.Max(contentSizeHeight, height);

            if (children.Count > 0)
            {
                Rectangle contentSize = getContentSize();
                contentSizeWidth = (int)Math.Max(contentSizeWidth, contentSize.Width);
                contentSizeHeight = (int)Math.Max(contentSizeHeight, contentSize.Height);

                Vector2 bounds = getBoundsSize();
                boundsWidth = Math.Max((int)bounds.X, boundsWidth);
                boundsHeight = Math.Max((int)bounds.Y, boundsHeight);
            }
        }

        private Rectangle getContentSize()
        {
            int x = 0, y = 0, w = 0, h = 0;
            for (int i = 0; i < children.Count; i++)
            {
                MenuItem child = children[i];

                if (!child.visible)
                    continue;

                int x1 = child.x;
                int y1 = child.y;

                if ((child.alignment & Alignment.HCENTER) != 0)
                    x1 = x1 - (child.getWidth() / 2);
                else if ((child.alignment & Alignment.RIGHT) != 0)
                    x1 = x1 - child.getWidth();

                if ((child.alignment & Alignment.VCENTER) != 0)
                    y1 = y1 - (child.getHeight() / 2);
                else if ((child.alignment & Alignment.BOTTOM) != 0)
                    y1 = y1 - child.getHeight();
            
                bool anchoredRight = ((child.anchor & Menu.ANCHOR_RIGHT) != 0);
                bool anchoredBottom = ((child.anchor & Menu.ANCHOR_BOTTOM) != 0);

                if (anchoredRight || anchoredBottom) 
                    continue;

                x = Math.Min(x1, x);
                y = Math.Min(y1, y);
                w = Math.Max(x1 + child.getWidth(), w);
                h = Math.Max(y1 + child.getHeight(), h);
            }

            return new Rectangle() { X = x, Y = y, Width = w - x, Height = h - y };
        }

        private Vector2 getBoundsSize()
        {
            int x = 0, y = 0, w = 0, h = 0;
            for (int i = 0; i < children.Count; i++)
            {
                MenuItem child = children[i];

                if (!child.visible)
                    continue;

                int x1 = child.x + child.dx;
                int y1 = child.y + child.dy;

                if ((child.anchor & Menu.ANCHOR_BOTTOM) != 0)
                    y1 = contentSizeHeight - y1; 

                if ((child.anchor & Menu.ANCHOR_RIGHT) != 0)
                    x1 = contentSizeWidth - x1;

                if ((child.alignment & Alignment.HCENTER) != 0)
                    x1 = x1 - (child.getWidth() / 2);
                else if ((child.alignment & Alignment.RIGHT) != 0)
                    x1 = x1 - child.getWidth();

                if ((child.alignment & Alignment.VCENTER) != 0)
                    y1 = y1 - (child.getHeight() / 2);
                else if ((child.alignment & Alignment.BOTTOM) != 0)
                    y1 = y1 - child.getHeight();

                x = Math.Min(x1, x);
                y = Math.Min(y1, y);
                w = Math.Max(x1 + child.getWidth(), w);
                h = Math.Max(y1 + child.getHeight(), h);
            }

            return new Vector2() { X = w - x, Y = h - y };
        }

        public int IndexOf()
        {
            if (parent != null)
                return parent.children.IndexOf(this);
            else
                return menu.Items.IndexOf(this);
        }
        

        public virtual void Prepare()
        {
            IsDirty = true;
            // -1 marks that no touch has been seen yet.
            prev_touch_x = -1;
            prev_touch_y = -1;

            scroll_x = 0f;
            scroll_dx = 0f;
            scroll_y = 0f;
            scroll_dy = 0f;


            // The whole parent is measured again so that anchors below use current sizes, this
            // item's included.
            if (parent != null)
                parent.Measure();
            else
                Measure();


            if (pack != null)
            {
                numFrames = pack.GetFramesWide();
                numAnimations = pack.GetFramesHigh();
                frame = initial_frame;
                animation = initial_animation;
            }

            // Finite loop counts that have already run out, where anim_loops is 0, do not restart.
            if (isAnimating && anim_loops != 0)
                Start(anim_style, anim_loops);

            // When anchored to the bottom only, placement_y is the distance up from the parent's
            // bottom. With a height of 800 and a placement_y of 100, y becomes 700.
            if (((anchor & Menu.ANCHOR_BOTTOM) != 0) &&
                ((anchor & Menu.ANCHOR_TOP) == 0))
            {
                int parentBottom = (parent != null) ? parent.getContentHeight() : menu.Height;
                y = parentBottom - placement_y;
            }

            // When anchored to the right only, placement_x is the distance in from the parent's
            // right edge. With a width of 480 and a placement_x of 20, x becomes 460.
            if (((anchor & Menu.ANCHOR_RIGHT) != 0) &&
                ((anchor & Menu.ANCHOR_LEFT) == 0))
            {
                int parentRight = (parent != null) ? parent.getContentWidth() : menu.Width;
                x = parentRight - placement_x;
            }

            // With no vertical anchor, y scales with the menu. A placement_y of 400 on an 800 base
            // and a 480-high menu gives 240.
            if (((anchor & Menu.ANCHOR_BOTTOM) == 0) &&
                ((anchor & Menu.ANCHOR_TOP) == 0))
            {
                y = (placement_y * menu.Height) / menu.BaseHeight;
            }

            if (((anchor & Menu.ANCHOR_RIGHT) == 0) &&
                ((anchor & Menu.ANCHOR_LEFT) == 0))
            {
                x = (placement_x * menu.Width) / menu.BaseWidth;
            }

            // Anchored top and bottom, a sized item stretches and keeps both margins. With base
            // 800, placement_y 100 and height 200 the bottom margin is 500, so a menu 1000 high
            // gives a height of 400.
            if (((anchor & Menu.ANCHOR_BOTTOM) != 0) &&
                ((anchor & Menu.ANCHOR_TOP) != 0) &&
                (height != 0))
            {
                int top = placement_y;
                int bottom = menu.BaseHeight - (placement_y + placement_height);
                height = menu.Height - bottom - top;
            }

            if (((anchor & Menu.ANCHOR_RIGHT) != 0) &&
                ((anchor & Menu.ANCHOR_LEFT) != 0) &&
                (width != 0))
            {
                int left = placement_x;
                int right = menu.BaseWidth - (placement_x + placement_width);
                width = menu.Width - right - left;
            }

            // Children are prepared after this item so they anchor against its updated size.
            for (int i = 0; i < children.Count; i++)
                children[i].Prepare();
        }

        public virtual MenuItem Clone(Menu menu)
        {
            // CreateMenuItem makes the instance, and Copy fills it from this item.
            MenuItem clone = menu.CreateMenuItem(this.name);
            clone.Copy(menu, this);
            return clone;
        }

        public virtual void Copy(Menu menu, MenuItem item)
        {
            name = item.name;
            control_style = item.control_style;
            text = item.text;
            toggle = item.toggle;
            selectable = item.selectable;
            enabled = item.enabled;
            visible = item.visible;
            mask = item.mask;
            allowFocus = item.allowFocus;
            scrolling = item.scrolling;
            depth = item.depth;
            _id = item._id;
            type = item.type;
            frame = item.frame;
            animation = item.animation;
            numFrames = item.numFrames;
            numAnimations = item.numAnimations;
            text_id = item.text_id;
            text_key = item.text_key;

            nav_up = item.nav_up;
            nav_right = item.nav_right;
            nav_down = item.nav_down;
            nav_left = item.nav_left;
            nav_A = item.nav_A;
            nav_B = item.nav_B;
            nav_X = item.nav_X;
            nav_Y = item.nav_Y;
            nav_select = item.nav_select;

            placement_x = item.placement_x;
            placement_y = item.placement_y;
            x = item.x;
            y = item.y;
            placement_width = item.placement_width;
            placement_height = item.placement_height;
            // Width and height come from the placement values, so sizes derived from text are
            // measured again below.
            width = placement_width;
            height = placement_height;
            alpha = item.alpha;
            alignment = item.alignment;
            anchor = item.anchor;
            rotation = item.rotation;
            initial_rotation = item.initial_rotation;

            trans_in = item.trans_in;
            trans_out = item.trans_out;
            trans_in_delay = item.trans_in_delay;
            trans_out_delay = item.trans_out_delay;
            trans_in_duration = item.trans_in_duration;
            trans_out_duration = item.trans_out_duration;

            isAnimating = item.isAnimating;
            anim_speed = item.anim_speed;
            anim_delay = item.anim_delay;
            anim_loop_delay = item.anim_loop_delay;
            rotation_speed = item.rotation_speed;

            img_name = item.img_name;
            image = item.image;
            pack = item.pack;
            font = item.font;

            color = item.color;
            stretch = item.stretch;
            tile = item.tile;
            stroke_color = item.stroke_color;
            stroke_width = item.stroke_width;
            isPriceless = item.isPriceless;
            // A top-level clone keeps the source's parent. Clones made for children are given this
            // item below.
            parent = item.parent;

            Measure();

            // Action arrays are built again from the copied strings, not shared with the source.
            actions_select = generateActions(nav_select);
            actions_A = generateActions(nav_A);
            actions_B = generateActions(nav_B);
            actions_X = generateActions(nav_X);
            actions_Y = generateActions(nav_Y);



            for (int i = 0; i < item.children.Count; i++)
            {
                // Children are cloned deeply through the target menu and attached to this copy.
                MenuItem child = item.children[i].Clone(menu);
                child.parent = this;
                children.Add(child);
            }
        }

        /*
        * Inserts the given menu item to a menu item's children array at a given index,
        * and automatically intializes all aspects of the child menu item.
        */
        public void insertChild(int index, MenuItem item)
        {
            item.parent = this;
            children.Insert(index, item);
        }

        /*
        * Finds a child menu item that has a matching given name and removes it from this menu item
        */
        public bool removeChild(string name)
        {
            if (children.ContainsKey(name))
            {
                children.Remove(name);
                return true;
            }
            return false;
        }

        /*
        * Indicates if this menu item, and this menu itemss children (if attached) are currently
        * in a state that would affect hiding this menu item. If a menu item is in the midst of a transition, or
        * an animation ( but not infinite animations, such as a background animation ), this menu item
        * has not been busy and can be hidden.  */
        public virtual bool IsBusy()
        {
            // Infinite frame animations do not count as busy. Only transition state and busy
            // children do.
            return ((state != MenuItemState.STATE_IDLE) || isMoving || hasActiveChildren);
        }

        public bool IsShown()
        {
            // An item with a pending delayed hide already counts as not shown.
            return (visible && !isHidden && hideDelay <= 0);
        }

        public bool HasScrollingParent()
        {
            MenuItem p = parent;
            while (p != null)
            {
                if (p.scrolling)
                    return true;
                p = p.parent;
            }
            return false;
        }



        /************ Menu item methods below here ********/

        public void SetXY(int x, int y)
        {
            this.x = x;
            this.y = y;
        }


        /*
        * Determines the x-axis menu item draw offset of this menu item, relative to its alignment.
        */
        public int alignX()
        {
            // With HCENTER, x is the centre. For example, x 240 with width 100 draws from 190.
            int x = this.x;

            if ((alignment & Alignment.HCENTER) != 0)
                x -= (getWidth() / 2);
            else if ((alignment & Alignment.RIGHT) != 0)
                x -= getWidth();

            return x;
        }


        /*
         * Determines the y-axis menu item draw offset of this menu item, relative to its alignment.
         * */
        public int alignY()
        {
            int y = this.y;

            if ((alignment & Alignment.VCENTER) != 0)
                y -= (getHeight() / 2);
            else if ((alignment & Alignment.BOTTOM) != 0)
                y -= getHeight();

            return y;
        }


        /*
        * Determines the x-axis menu item draw offset of this menu item.
        *
        * The x-axis coordinate will be calculated by taking in to account the
        * menu items current alignment value in addition to the size of this menu item.
        * 
        * Furthermore, this function will also take into account the x-axis offsets of this menu items
        * parents to arrive at a final coordinate where the menu item should be drawn.
        *
        * Example result: If the menu item's alignment is to right, the returned x-value will indicate
        * the starting pixel in where to draw this menu item while keeping the menu item aligned to the right.
        */
        public int getX()
        {
            int x = alignX() + this.dx;

            MenuItem p = parent;
            while (p != null)
            {
                x += p.alignX() + p.dx + (int)p.scroll_x;
                p = p.parent;
            }

            return x;
        }



        /*
        * Determines the y-axis menu item draw offset of this menu item.
        *
        * The y-axis coordinate will be calculated by taking in to account the
        * menu items current alignment value in addition to the size of this menu item.
        * 
        * Furthermore, this function will also take into account the y-axis offsets of this menu items
        * parents to arrive at a final coordinate where the menu item should be drawn.
        *
        * Example result: If the menu item's alignment is to bottom, the returned y-value will indicate
        * the starting pixel in where to draw this menu item while keeping the menu item aligned to the bottom.
        */
        public int getY()
        {
            int y = alignY() + this.dy;

            MenuItem p = parent;
            while (p != null)
            {
                y += p.alignY() + p.dy + (int)p.scroll_y;
                p = p.parent;
            }

            return y;
        }


        /*
        * Determines the width of this menu item.
        * If a MenuItems width property has been set, the value of width will be returned.
        * If a MenuItem does not have a width manually set, the width will be determined by
        * determining the length of this menu item's children, by accumlating a child's alignment
        * and size properties - and by this menu item's own size if it is larger.
        */
        public int getWidth()
        {
            // A width of 0 means no fixed size, and the measured bounds are used.
            if (this.width != 0)
                return width;

            return boundsWidth;
        }

        /*
         * Determines the height of this menu item.
         * If a MenuItems height property has been set, the value of height will be returned.
         * If a MenuItem does not have a height manually set, the height will be determined by
         * determining the length of this menu item's children, by accumlating a child's alignment
         * and size properties - and by this menu item's own size if it is larger.
        */
        public int getHeight()
        {
            if (this.height != 0)
                return height;

            return boundsHeight;
        }		

        public int getContentWidth()
        {
            // Content width, unlike getWidth(), leaves out children's offsets and right and bottom
            // anchors.
            if (this.width != 0)
                return width;

            return contentSizeWidth;
        }


        public int getContentHeight()
        {
            if (this.height != 0)
                return height;

            return contentSizeHeight;
        }		

	


        /*
        * Sets this menu item as visible and ready for drawing. Also
        * will set all children to visible as well.
        * This function will initiate any transition effects if delay has been set to 0.
        */
        public virtual void Show(int delay)
        {
            // A hidden item is prepared again before it is shown, so layout and animation start
            // fresh.
            if (!this.visible)
                Prepare();

            // should be reset in case menu is hidden 
            // during it's hideDelay time
            this.hideDelay = 0; 
            this.isHidden = false;
            this.visible = true;
            StartTransitionIn(delay);
        }

        public void Show()
        {
            Show(0);
        }

        public void Hide()
        {
            Hide(0);
        }

        /*
        * Sets this menu item to be hidden. This does not remove the menu item from
        * existance, but rather renders the menu item invisible once
        * all transition effects have been completed.
        * Furthermore, this function will immediately hide this items children as well.
        */
        public virtual void Hide(int delay)
        {
            // A positive delay only schedules the hide. Update performs it later, and Show()
            // cancels it by clearing hideDelay.
            if (delay > 0)
            {
                hideDelay = delay;
                return;
            }

            this.isHidden = true;
            StartTransitionOut(delay);

            // With no out-transition and no busy children the item disappears at once. Otherwise
            // Update clears visible when everything is idle.
            if ((trans_out == TransitionStyle.TRANSITION_NONE) && !hasActiveChildren)
                this.visible = false;
        }

        /* 
        * Sets all children to be hidden. This will also initate all transition effects if available.
        * This has the same effect as calling #Item.Hide on each individual item that is a child of this menu.
        */
        public void HideChildren(int delay)
        {
            for (int i = 0; i < children.Count; i++)
                children[i].Hide(delay);
        }


        public virtual void Update(Noodles.Game.GameTime gameTime)
        {
            long dt = gameTime.ElapsedGameTime();
            anim_time += dt;

            #region update
            // A pending delayed hide counts down here and calls Hide(0) when it expires.
            if (hideDelay > 0)
            {
                hideDelay -= dt;
                if (hideDelay <= 0)
                    Hide(0);
            }

            if (enabled)
            {
                if (scrolling)
                {
                    // Horizontal scrolling only happens when the content is wider than the placed
                    // width.
                    if (contentSizeWidth > placement_width)
                    {
                        if (Math.Abs(scroll_dx) > 0)
                            IsDirty = true;

                        // Drag velocity moves the content. A positive scroll_dx, from a finger
                        // moving left, scrolls the content left. The velocity then decays by
                        // DECELERATION_RATE each update, so 1000 becomes 820 and then about 672.
                        scroll_x -= scroll_dx;
                        scroll_dx *= DECELERATION_RATE;
                        if (Math.Abs(scroll_dx) < 1)
                            scroll_dx = 0;

                        // Past the start edge the offset shrinks by 18% per update, springing back
                        // towards 0.
                        if (scroll_x > 0)
                        {
                            scroll_x *= DECELERATION_RATE;
                            if (scroll_x < 1)
                                scroll_x = 0;
                        }

                        // maxX is at or below 0 and is the furthest the content may scroll. With a
                        // placement_width of 400 and content 600 wide it is -200. An overshoot to
                        // -250 comes back to about -241 on the next update.
                        float maxX = placement_width - contentSizeWidth;
                        if (scroll_x < maxX)
                        {
                            float delta = maxX - scroll_x;
                            scroll_x = maxX - (delta * DECELERATION_RATE);
                        }
                    }

                    // Vertical scrolling follows the same rules, using placement_height and
                    // contentSizeHeight.
                    if (contentSizeHeight > placement_height && enabled)
                    {
                        if (Math.Abs(scroll_dy) > 0)
                            IsDirty = true;

                        scroll_y -= scroll_dy;
                        scroll_dy *= DECELERATION_RATE;
                        if (Math.Abs(scroll_dy) < 1)
                            scroll_dy = 0;

                        if (scroll_y > 0)
                        {
                            scroll_y *= DECELERATION_RATE;
                            if (scroll_y < 1)
                                scroll_y = 0;
                        }

                        float maxY = placement_height - contentSizeHeight;

                        if (scroll_y < maxY)
                        {
                            float delta = maxY - scroll_y;
                            scroll_y = maxY - (delta * DECELERATION_RATE);
                        }
                    }
                }
            }

            if (rotation_speed != 0)
            {
                IsDirty = true;
                // rotation_speed is in degrees per second. At 90 with a 16 ms frame this adds 1.44
                // degrees. Only values above 360 are wrapped.
                float dr = rotation_speed * dt / 1000f;
                rotation_dx += dr;
                while (rotation_dx > 360)
                    rotation_dx -= 360f;
            }

            if (rotationDuration > 0)
            {
                IsDirty = true;
                // t is clamped to the duration, so once the duration has passed rotation stays at
                // toAngle.
                int t = (int)Math.Min(anim_time - rotationStart, rotationDuration);
                rotation = Math.Lerp(fromAngle, toAngle, t * 1f / rotationDuration);
            }

            if (isAnimating && anim_time > anim_next_frame)
            {
                IsDirty = true;
                // frames counts how many anim_speed periods have passed beyond the due time, and
                // is at least 1. When anim_speed is 40 and the update is 100 ms late, frames is 2.
                // Only the marquee uses more than one frame per update. anim_speed must be
                // non-zero here because it is a divisor.
                int frames = (int)(anim_time - anim_next_frame) / anim_speed;
                if (frames < 1) frames = 1;
                anim_next_frame = anim_time + anim_speed;

                if (type == MenuItemType.TYPE_MARQUEE_TEXT)
                {
                    int px = parent != null ? parent.x + parent.getWidth() : menu.Width;
                    dx -= frames;
                    // The marquee moves one pixel per frame to the left. Once its right edge
                    // passes x = 0 it either restarts at the parent's right edge, where x + dx
                    // equals px, or is detached from its parent.
                    if (dx < -x - getWidth())
                    {
                        if (marqueeLoop)
                            dx = px - x;
                        else if (parent != null)
                        {
                            parent.children.Remove(this); parent = null;
                        }
                    }
                }
                else
                {
                    switch (anim_style)
                    {
                        case AnimationStyle.ANIM_NORMAL:
                            if (++frame < numFrames)
                                break;

                            // anim_loops of -1 repeats forever. Otherwise each finished cycle uses
                            // up one loop, and on the last the animation stops on its final frame.
                            // anim_loop_delay pauses between cycles.
                            if ((anim_loops == -1) || (--anim_loops > 0))
                            {
                                frame = 0;
                                anim_next_frame += anim_loop_delay;
                            }
                            else
                            {
                                frame = numFrames - 1;
                                isAnimating = false;
                            }
                            break;

                        case AnimationStyle.ANIM_REVERSE:
                            // ANIM_REVERSE plays from the last frame down to 0, with the same loop
                            // rules as ANIM_NORMAL.
                            if (--frame < 0)
                            {
                                if ((anim_loops == -1) || (--anim_loops > 0))
                                {
                                    frame = numFrames - 1;
                                    anim_next_frame += anim_loop_delay;
                                }
                                else
                                {
                                    frame = 0;
                                    isAnimating = false;
                                }
                            }
                            break;
                    }
                }
            }

            switch (state)
            {
                case MenuItemState.STATE_TRANSITION_IN:
                case MenuItemState.STATE_TRANSITION_OUT:
                case MenuItemState.STATE_TRANSITIONING:
                    IsDirty = true;

                    // While delay is positive, elapsed counts from when the transition was set up.
                    // Once it reaches delay, start_time restarts and delay becomes -1, so each
                    // delay is waited out only once. transition_timer stays 0 until then.
                    int elapsed = (int)(anim_time - start_time);
                    int remaining = (int)(trans_duration - elapsed);
                    // totalTime is at least 1 ms, so clamping elapsed below never uses a zero
                    // upper bound. A trans_duration of 0 leaves remaining at or below 0, so the
                    // item snaps to its end state on the first frame after the delay.
                    int totalTime = (int)Math.Max(trans_duration, 1);

                    if (delay > 0)
                    {
                        if (elapsed >= delay)
                        {
                            start_time = anim_time;
                            delay = -1;
                        }
                        transition_timer = 0;
                    }
                    else
                    {
                        transition_timer = elapsed;

                        Vector2 origin = new Vector2 { X = trans_start_x, Y = trans_start_y };
                        Vector2 target = new Vector2 { X = trans_end_x, Y = trans_end_y };
                        float distance = Vector2.Distance(origin, target);
                        float angle = MeasureAngle(origin, target);

                        elapsed = (int)Math.Min(elapsed, totalTime);

                        float t = 0;
                        // perc is the fraction of the duration used so far. For example, 150 ms
                        // into a 300 ms transition gives 0.5.
                        float perc = (elapsed * 1f) / trans_duration;

                        // While time remains, t is the distance travelled along the line from
                        // start to end. The else branch snaps to the exact end values so rounding
                        // from the curves below is not left over.
                        if (remaining > 0)
                        {
                            switch (currentTransition)
                            {
                                case TransitionEffect.SLIDE:
                                    t = Math.Lerp(0f, distance, perc);
                                    break;
                                case TransitionEffect.EASE:
                                    {
                                        // A sine over -PI/2..PI/2, rescaled to 0..1, starts
                                        // slowly, speeds up and slows down again. At perc 0.5 the
                                        // item is half way.
                                        float eased_perc = Math.Lerp(
                                             -Math.PI / 2f,
                                             Math.PI / 2f, perc);
                                        float durv = 0.5f * Math.Sin(eased_perc) + 0.5f;
                                        t = distance * durv;
                                    }
                                    break;
                                case TransitionEffect.EASE_BEGIN:
                                    {
                                        // sin(-PI/2..0) + 1 runs 0..1 and is slow at first and
                                        // fast at the end. At perc 0.5 it has covered about 29% of
                                        // the distance. Out transitions use this curve.
                                        float eased_perc = Math.Lerp(-Math.PI / 2f, 0, perc);

                                        float durv = Math.Sin(eased_perc) + 1f;
                                        t = distance * durv;
                                    }
                                    break;
                                case TransitionEffect.EASE_END:
                                    {
                                        // sin(0..PI/2) is fast at first and slow at the end. At
                                        // perc 0.5 it has covered about 71%. In transitions use
                                        // this curve.
                                        float eased_perc = Math.Lerp(0, Math.PI / 2f, perc);
                                        float durv = Math.Sin(eased_perc);
                                        t = distance * durv;
                                    }
                                    break;
                                case TransitionEffect.BOUNCE_BEGIN:
                                    {
                                        // For the first 70% of the time the item moves backwards
                                        // by up to bounce_amt percent of the distance, with the
                                        // peak at perc 0.35. It then covers the whole distance
                                        // linearly in the last 30%. With distance 200 and
                                        // bounce_amt 20 it first pulls back 40 px.
                                        float boundary = .7f;

                                        if (perc < boundary)
                                        {
                                            float bounce_perc = Math.Lerp(0, Math.PI, perc / boundary);
                                            float bounce_amt = Math.Sin(bounce_perc) * this.bounce_amt / 100;
                                            t = distance * -bounce_amt;
                                        }
                                        else
                                        {
                                            perc -= boundary;
                                            boundary = 1f - boundary;
                                            t = Math.Lerp(0, distance, perc / boundary);
                                        }
                                    }
                                    break;
                                case TransitionEffect.BOUNCE_END:
                                    {
                                        // The item covers the whole distance linearly in the first
                                        // 30% of the time. For the remaining 70% it overshoots by
                                        // up to bounce_amt percent and comes back. With distance
                                        // 200 and bounce_amt 20 it reaches 240 at perc 0.65.
                                        float boundary = 0.3f;
                                        if (perc < boundary)
                                        {
                                            t = Math.Lerp(0, distance, perc / boundary);
                                        }
                                        else
                                        {
                                            perc -= boundary;
                                            boundary = 1f - boundary;
                                            float bounce_perc = Math.Lerp(0f, Math.PI, perc / boundary);
                                            float bounce_amt = Math.Sin(bounce_perc) * this.bounce_amt / 100;
                                            t = distance + (distance * bounce_amt);
                                        }
                                    }
                                    break;
                            }

                            if (fromAlpha != toAlpha)
                                alpha = (int)Math.Lerp(fromAlpha, toAlpha, perc);

                            if (trans_end_x != trans_start_x)
                            {
                                // dx is cleared first because getX() includes this item's own dx.
                                // The result puts the drawn position at trans_start_x +
                                // t*cos(angle).
                                dx = 0;
                                dx = trans_start_x - getX() + (int)(t * Math.Cos(angle));
                            }

                            if (trans_end_y != trans_start_y)
                            {
                                dy = 0;
                                // The sine is negated because MeasureAngle flips the Y axis to
                                // point up, while screen Y grows downwards.
                                dy = trans_start_y - getY() + (int)(-(t * Math.Sin(angle)));
                            }
                        }
                        else
                        {
                            alpha = toAlpha;
                            // With updateLocation, the move becomes permanent in x and y and the
                            // offsets are cleared. Otherwise x and y keep their rest values and
                            // dx/dy hold the item at the end point.
                            if (trans_updateLocation)
                            {
                                x += (trans_end_x - trans_start_x);
                                y += (trans_end_y - trans_start_y);
                                dx = 0;
                                dy = 0;
                            }
                            else
                            {
                                if (trans_end_x != trans_start_x)
                                {
                                    dx = 0;
                                    dx = trans_end_x - getX();
                                }
                                if (trans_end_y != trans_start_y)
                                {
                                    dy = 0;
                                    dy = trans_end_y - getY();
                                }
                            }

                            // Only a finished out-transition makes the item invisible.
                            // STATE_TRANSITION_OUT is set by StartTransitionOut after
                            // TransitionTo.
                            if (isHidden & state == MenuItemState.STATE_TRANSITION_OUT)
                                visible = false;

                            state = MenuItemState.STATE_IDLE;
                        }
                    }
                    break;

            }

            // hasActiveChildren is rebuilt every frame from the children's IsBusy(). Dirty flags
            // also propagate upwards, so a parent redraws when any descendant changes.
            hasActiveChildren = false;
            if (children.Count > 0)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    MenuItem c = children[i];
                    c.Update(gameTime);

                    hasActiveChildren |= c.IsBusy();

                    this.IsDirty |= c.IsDirty;
                }
            }

            // This catches hidden items whose own transition ended earlier but whose children were
            // still busy. They become invisible only when the whole subtree is idle.
            if (this.isHidden && this.state == MenuItemState.STATE_IDLE && !this.hasActiveChildren)
            {
                this.visible = false;
            }	

            #endregion
        }

        /**
         * Normalizes the given angle so it's positive and between 0 and 2 PI radians
         */
        private float NormalizeAngle(float angle)
        {
            // The % operator keeps the sign of a negative angle, so 2*PI is added to it. For
            // example, -PI/2 becomes 3*PI/2. The result lies in [0, 2*PI).
            if (angle < 0)
                return MathHelper.TwoPi + angle % MathHelper.TwoPi;
            else
                return angle % MathHelper.TwoPi;
        }

        /**
         * Measures the Angle, in radians, between the two points given
         */
        private float MeasureAngle(Vector2 origin, Vector2 target)
        {
            // This formula assumes the Y axis is pointing down, 
            // so we need to reverse it
            origin.Y = -origin.Y;
            target.Y = -target.Y;

            // Calculate the deltas
            Vector2 v = Vector2.Subtract(target, origin);
            // A vertical line is handled apart from the rest, since v.X is 0 and cannot divide. A
            // target straight below on screen returns 3*PI/2. Identical points return 0.
            if (v.X == 0)
            {
                if (target.Y > origin.Y)
                {
                    return MathHelper.PiOver2;
                }
                else if (target.Y < origin.Y)
                {
                    return MathHelper.PiOver2 * 3;
                }
                return 0;
            }

            double atan = Math.Atan(v.Y / v.X);

            // The Atan method will only take us so 
            // far around the circle
            // let's adjust it depending on the target
            if (target.X >= origin.X && target.Y <= origin.Y) // Right, Top
            {
                atan = MathHelper.TwoPi + atan;
            }
            else if (target.X < origin.X) // Left, Top or Left, Bottom
            {
                atan = MathHelper.Pi + atan;
            }

            return NormalizeAngle((float)atan);
        }

        public virtual bool ContainsPoint(float point_x, float point_y)
        {
            int cx = dx;
            int cy = dy;

            float px;

            bool rotated = parent != null && (parent.rotation + parent.rotation_dx) != 0f;
            if (rotated)
            {
                // When the parent is rotated, the item's x/y is rotated around the parent's
                // half-size point before the hit test.
                int w = parent.getWidth() / 2;
                int h = parent.getHeight() / 2;
                px = parent.rotation + (parent.rotation_dx / 360f);
                float ang = Noodles.Math.ToRadians(px);

                // translate points relative to center of image
                int relX = x - w;
                int relY = y - h;

                // calculate polar coords of point p2 - p1 relative 
                // to p1 and add back the center of rotation 
                float a = (float)System.Math.Atan2(relY, relX);
                double r = System.Math.Sqrt(relX * relX + relY * relY);

                cx += w + (int)(r * System.Math.Cos(a + ang));
                cy += h + (int)(r * System.Math.Sin(a + ang));
            }
            else
            {
                cx += x;
                cy += y;
            }

            if ((alignment & Alignment.HCENTER) != 0)
                cx = cx - (getWidth() / 2);
            else if ((alignment & Alignment.RIGHT) != 0)
                cx = cx - (getWidth());

            if ((alignment & Alignment.VCENTER) != 0)
                cy = cy - (getHeight() / 2);
            else if ((alignment & Alignment.BOTTOM) != 0)
                cy = cy - (getHeight());

            // A non-zero width with zero height makes a circular touch area. Its radius is
            // width/2, measured from the aligned corner point (cx, cy).
            bool circularTouchArea = getWidth() > 0 && getHeight() == 0;

            Vector2 touch_xy = new Vector2(point_x, point_y);
            Vector2 position_xy = new Vector2(cx, cy);

            long radius = getWidth() / 2;
            double dist = Vector2.Distance(touch_xy, position_xy);

            if ((!circularTouchArea && point_x >= cx && point_x <= (cx + getWidth()) &&
                point_y >= cy && point_y <= (cy + getHeight())) ||
                (circularTouchArea && dist <= radius))
            {
                return true;
            }

            return false;
        }

        private bool _dragEnabled = false;
        public virtual MenuItem HandleTouch(TouchLocation touch, int offset_x, int offset_y)
        {
            // Items tied to one control style ignore touches when the game uses a different one.
            if (control_style != MenuControlStyle.ANY && control_style != menu.parent.ControlStyle)
                return null;

            float point_x = touch.X;
            float point_y = touch.Y;

            // offset_x and offset_y carry the parent's drawn corner plus its scroll offset, so
            // nested items test in screen coordinates.
            int d_x = dx + offset_x;
            int d_y = dy + offset_y;

            float px, py;

            bool rotated = parent != null && (parent.rotation + parent.rotation_dx) != 0f;
            if (rotated)
            {
                int w = parent.getWidth() / 2;
                int h = parent.getHeight() / 2;
                px = parent.rotation + (parent.rotation_dx / 360f);
                float ang = Noodles.Math.ToRadians(px);

                // translate points relative to center of image
                int relX = x - w;
                int relY = y - h;

                // calculate polar coords of point p2 - p1 relative 
                // to p1 and add back the center of rotation 
                float a = (float)System.Math.Atan2(relY, relX);
                double r = System.Math.Sqrt(relX * relX + relY * relY);

                d_x += w + (int)(r * System.Math.Cos(a + ang));
                d_y += h + (int)(r * System.Math.Sin(a + ang));
            }
            else
            {
                d_x += x;
                d_y += y;
            }

            px = touch.X;
            py = touch.Y;

            if ((alignment & Alignment.HCENTER) != 0)
                d_x = d_x - (getWidth() / 2);
            else if ((alignment & Alignment.RIGHT) != 0)
                d_x = d_x - (getWidth());

            if ((alignment & Alignment.VCENTER) != 0)
                d_y = d_y - (getHeight() / 2);
            else if ((alignment & Alignment.BOTTOM) != 0)
                d_y = d_y - (getHeight());

            bool circularTouchArea = getWidth() > 0 && getHeight() == 0;

            Vector2 touch_xy = new Vector2(px, py);
            Vector2 position_xy = new Vector2(d_x, d_y);

            long radius = getWidth() / 2;
            double dist = Vector2.Distance(touch_xy, position_xy);

            // Every new press resets dragging, so only a press that lands on this item can start a
            // drag.
            if (touch.State == TouchState.Pressed)
                _dragEnabled = false;

            if (enabled)
            {
                if ((!circularTouchArea && point_x >= d_x && point_x <= (d_x + getWidth()) &&
                    point_y >= d_y && point_y <= (d_y + getHeight())) ||
                    (circularTouchArea && dist <= radius))
                {
                    if (touch.State == TouchState.Pressed)
                    {
                        _dragEnabled = true;
                    }
                    else if (touch.State == TouchState.Moved && _dragEnabled)
                    {
                        // The drag amount is the previous point minus the current one. It is
                        // positive when the finger moves left or up.
                        ItemDragged(prev_touch_x - point_x, prev_touch_y - point_y);
                    }

                    prev_touch_x = point_x;
                    prev_touch_y = point_y;

                    // Children are tested in list order and the first hit wins. Only visible,
                    // enabled, non-transparent children take part.
                    for (int i = 0; i < children.Count; i++)
                    {
                        MenuItem c = children[i];
         

                       
                        if (c.visible && c.enabled && c.alpha > 0)
                        {

                            MenuItem found = c.HandleTouch(touch, (int)(d_x + this.scroll_x), (int)(d_y + this.scroll_y));
                            if (found != null)
                                return found;
                        }

                    }

                    
                    // A hit on an item that cannot take focus returns null, even though its
                    // children were searched.
                    if (allowFocus)
                        return this;

                }
            }
            

            return null;
        }

        public virtual void ItemDragged(float amt_x, float amt_y)
        {
            // Dragging only sets scroll velocity on an idle, scrolling item with children. Update
            // applies and decays it.
            if (state == MenuItemState.STATE_IDLE && children.Count > 0 && scrolling)
            {
                if (contentSizeWidth > width && amt_x != 0)
                    this.scroll_dx = amt_x;
                if (contentSizeHeight > height && amt_y != 0)
                    this.scroll_dy = amt_y;
            }
        }


        /*
        * Sets up the animation counters to start animing the menu item. 
        */
        public void Start()
        {
            isAnimating = true;
            anim_next_frame = anim_time + anim_speed + anim_delay;
        }


        public void Start(AnimationStyle style, int num_loops)
        {
            isAnimating = true;
            anim_style = style;
            anim_loops = num_loops;
            anim_next_frame = anim_time + anim_speed + anim_delay;
        }


        public bool IsOnScreen()
        {
            Rectangle bounds = new Rectangle(0, 0, MenuSystem.SCREEN_W, MenuSystem.SCREEN_H);
            return bounds.RectInRect(Bounds);
        }


        public virtual void StartTransitionIn(long dt)
        {
            transition_timer = 0;
            scroll_dx = 0f;
            scroll_dy = 0f;
            isHidden = false;

            if (trans_in != TransitionStyle.TRANSITION_NONE)
            {
                // Offsets are cleared first so the start and end points are measured from the
                // item's rest position.
                this.dx = 0;
                this.dy = 0;
                trans_start_x = getX();
                trans_start_y = getY();
                trans_end_x = getX();
                trans_end_y = getY();

                switch (trans_in)
                {
                    case TransitionStyle.TRANSITION_SLIDE_UP:
                    case TransitionStyle.TRANSITION_EASE_UP:
                    case TransitionStyle.TRANSITION_BOUNCE_UP:
                        alpha = toAlpha = 255;
                        // The item enters from just below the screen and ends at its rest
                        // position.
                        trans_start_y = MenuSystem.SCREEN_H;
                        break;
                    case TransitionStyle.TRANSITION_SLIDE_DOWN:
                    case TransitionStyle.TRANSITION_EASE_DOWN:
                    case TransitionStyle.TRANSITION_BOUNCE_DOWN:
                        alpha = toAlpha = 255;
                        // The item starts one full height above the top edge.
                        trans_start_y = -getHeight();
                        break;
                    case TransitionStyle.TRANSITION_SLIDE_LEFT:
                    case TransitionStyle.TRANSITION_EASE_LEFT:
                    case TransitionStyle.TRANSITION_BOUNCE_LEFT:
                        alpha = toAlpha = 255;
                        trans_start_x = MenuSystem.SCREEN_W;
                        break;
                    case TransitionStyle.TRANSITION_SLIDE_RIGHT:
                    case TransitionStyle.TRANSITION_EASE_RIGHT:
                    case TransitionStyle.TRANSITION_BOUNCE_RIGHT:
                        alpha = toAlpha = 255;
                        trans_start_x = -getWidth();
                        break;
                    case TransitionStyle.TRANSITION_FADE:
                        alpha = 0;
                        toAlpha = 255;
                        break;
                }

                // Any style not listed keeps FADE, which moves nothing because start and end
                // points are equal.
                TransitionEffect style = TransitionEffect.FADE;
                switch (trans_in)
                {
                    case TransitionStyle.TRANSITION_SLIDE_UP:
                    case TransitionStyle.TRANSITION_SLIDE_DOWN:
                    case TransitionStyle.TRANSITION_SLIDE_LEFT:
                    case TransitionStyle.TRANSITION_SLIDE_RIGHT:
                        style = TransitionEffect.SLIDE;
                        break;

                    case TransitionStyle.TRANSITION_EASE_UP:
                    case TransitionStyle.TRANSITION_EASE_DOWN:
                    case TransitionStyle.TRANSITION_EASE_LEFT:
                    case TransitionStyle.TRANSITION_EASE_RIGHT:
                        style = TransitionEffect.EASE_END;
                        break;

                    case TransitionStyle.TRANSITION_BOUNCE_UP:
                    case TransitionStyle.TRANSITION_BOUNCE_DOWN:
                    case TransitionStyle.TRANSITION_BOUNCE_LEFT:
                    case TransitionStyle.TRANSITION_BOUNCE_RIGHT:
                        style = TransitionEffect.BOUNCE_END;
                        break;
                }

                TransitionTo(style, trans_start_x, trans_start_y, trans_end_x, trans_end_y, toAlpha,
                    trans_in_delay + dt, trans_in_duration, false);
                // The state is set after TransitionTo because TransitionTo always sets
                // STATE_TRANSITIONING.
                state = MenuItemState.STATE_TRANSITION_IN;
            }

            for (int i = 0; i < children.Count; i++)
            {
                MenuItem child = children[i];
                // Children get this item's trans_in_delay added to the incoming delay, so delays
                // add up down the tree. A parent with 100 ms and a child with 50 ms makes the
                // child wait 150 ms after Show(0).
                child.StartTransitionIn(trans_in_delay + dt);
            }
        }

        public virtual void StartTransitionOut(long dt)
        {
            // Items already off screen skip their out-transition and go idle. Their children are
            // still processed below.
            if (IsOnScreen())
            {
                if (trans_out != TransitionStyle.TRANSITION_NONE)
                {
                    MenuItem parent = this.parent;
                    while (parent != null)
                    {
                        // Ancestors are marked busy at once. Hide() checks hasActiveChildren right
                        // after StartTransitionOut, so a parent with no out-transition of its own
                        // stays visible while its children slide out.
                        parent.hasActiveChildren = true;
                        parent = parent.parent;
                    }

                    // The item is measured again so Bounds reflects current content before the end
                    // point is picked.
                    Measure();

                    trans_start_x = getX();
                    trans_start_y = getY();
                    trans_end_x = trans_start_x;
                    trans_end_y = trans_start_y;
                    dx = 0;
                    dy = 0;

                    // deltaX and deltaY are how far the drawn corner lies to the right of or below
                    // the leftmost and topmost bound. Adding them to the screen edge makes even
                    // the furthest-out child clear the screen.
                    int deltaX = (int)(getX() - Bounds.X);
                    int deltaY = (int)(getY() - Bounds.Y);

                    // Non-fade out-transitions keep the current alpha.
                    toAlpha = alpha;
                    switch (trans_out)
                    {
                        case TransitionStyle.TRANSITION_SLIDE_UP:
                        case TransitionStyle.TRANSITION_EASE_UP:
                        case TransitionStyle.TRANSITION_BOUNCE_UP:
                            // The item ends one pixel beyond the top edge, past its full bounds
                            // height.
                            trans_end_y = (int)(-Bounds.Height - 1);
                            break;

                        case TransitionStyle.TRANSITION_SLIDE_DOWN:
                        case TransitionStyle.TRANSITION_EASE_DOWN:
                        case TransitionStyle.TRANSITION_BOUNCE_DOWN:
                            trans_end_y = MenuSystem.SCREEN_H + deltaY + 1;
                            break;

                        case TransitionStyle.TRANSITION_SLIDE_LEFT:
                        case TransitionStyle.TRANSITION_EASE_LEFT:
                        case TransitionStyle.TRANSITION_BOUNCE_LEFT:
                            trans_end_x = (int)(-Bounds.Width - 1);
                            break;

                        case TransitionStyle.TRANSITION_SLIDE_RIGHT:
                        case TransitionStyle.TRANSITION_EASE_RIGHT:
                        case TransitionStyle.TRANSITION_BOUNCE_RIGHT:
                            trans_end_x = MenuSystem.SCREEN_W + deltaX + 1;
                            break;

                        case TransitionStyle.TRANSITION_FADE:
                            toAlpha = 0;
                            break;
                    }

                    TransitionEffect style = TransitionEffect.FADE;
                    switch (trans_out)
                    {
                        case TransitionStyle.TRANSITION_SLIDE_UP:
                        case TransitionStyle.TRANSITION_SLIDE_DOWN:
                        case TransitionStyle.TRANSITION_SLIDE_LEFT:
                        case TransitionStyle.TRANSITION_SLIDE_RIGHT:
                            style = TransitionEffect.SLIDE;
                            break;

                        case TransitionStyle.TRANSITION_EASE_UP:
                        case TransitionStyle.TRANSITION_EASE_DOWN:
                        case TransitionStyle.TRANSITION_EASE_LEFT:
                        case TransitionStyle.TRANSITION_EASE_RIGHT:
                            style = TransitionEffect.EASE_BEGIN;
                            break;

                        case TransitionStyle.TRANSITION_BOUNCE_UP:
                        case TransitionStyle.TRANSITION_BOUNCE_DOWN:
                        case TransitionStyle.TRANSITION_BOUNCE_LEFT:
                        case TransitionStyle.TRANSITION_BOUNCE_RIGHT:
                            style = TransitionEffect.BOUNCE_BEGIN;
                            break;
                    }

                    TransitionTo(style, trans_start_x, trans_start_y, trans_end_x, trans_end_y, toAlpha,
                        trans_out_delay + dt, trans_out_duration, false);
                    // Same order as for the in-transition: TransitionTo sets STATE_TRANSITIONING,
                    // and the out state must win so Update can turn the item invisible at the end.
                    state = MenuItemState.STATE_TRANSITION_OUT;
                    scroll_dx = 0f;
                    scroll_dy = 0f;
                }
            }
            else
            {
                state = MenuItemState.STATE_IDLE;
            }

            for (int i = 0; i < children.Count; i++)
            {
                MenuItem child = children[i];
                // Out delays add up down the tree in the same way as in-transition delays.
                child.StartTransitionOut(trans_out_delay + dt);
            }
        }

        public void TransitionTo(TransitionEffect style, int toX, int toY,
            long delay, long duration)
        {
            // The target is given in alignment coordinates and converted to the drawn corner,
            // which is what getX() returns. For example, HCENTER with toX 240 and width 100 gives
            // 190.
            if ((alignment & Alignment.HCENTER) != 0)
                toX -= (getWidth() / 2);
            else if ((alignment & Alignment.RIGHT) != 0)
                toX -= getWidth();

            if ((alignment & Alignment.VCENTER) != 0)
                toY -= (getHeight() / 2);
            else if ((alignment & Alignment.BOTTOM) != 0)
                toY -= getHeight();

            // updateLocation is true, so x and y are moved for good when this transition ends.
            TransitionTo(style, getX(), getY(), toX, toY, alpha, delay, duration, true);
        }

        public void TransitionTo(TransitionEffect style, int fromX, int fromY,
                int toX, int toY, int toAlpha, long delay, long duration, bool updateLocation)
        {

            // When a transition is interrupted, its current offset is folded into x and y. The new
            // transition then starts from where the item is drawn, not from where the old one
            // began.
            if (state != MenuItemState.STATE_IDLE)
            {
                x += dx;
                y += dy;
                dx = 0;
                dy = 0;
            }

            state = MenuItemState.STATE_TRANSITIONING;
            start_time = anim_time;
            last_update = -1;
            this.delay = delay;
            this.toAlpha = toAlpha;
            this.fromAlpha = alpha;
            this.trans_updateLocation = updateLocation;
            this.currentTransition = style;
            trans_duration = duration;
            trans_start_x = fromX;
            trans_start_y = fromY;
            trans_end_x = toX;
            trans_end_y = toY;
            dx = 0;
            dy = 0;
            // After dx and dy are cleared, this places the item at fromX/fromY at once. During a
            // delay it already sits at its starting point.
            dx = trans_start_x - getX();
            dy = trans_start_y - getY();
        }

        public virtual void RotateTo(float angleInDegrees, long duration)
        {
            // No new rotation starts when the item is already at the target angle. Any spin offset
            // is dropped so the rotation begins from the plain rotation value.
            if (rotation + rotation_dx != angleInDegrees)
            {
                rotation_dx = 0;
                fromAngle = rotation + rotation_dx;
                toAngle = angleInDegrees;
                rotationStart = anim_time;
                rotationDuration = duration;
            }
        }


        /// <summary>
        /// Called when this or a parent item is selected
        /// For keyboard/gamepad controllers
        /// </summary>
        public virtual void GotFocus()
        {
            IsDirty = true;

            // Busy items, such as ones in a transition, do not take focus. Each child checks its
            // own allowFocus.
            if (allowFocus && (IsBusy() == false))
            {
                hasFocus = true;

                switch (type)
                {
                    case MenuItemType.TYPE_BUTTON:
                        // Buttons use animation row 1 of the packed image while focused and row 0
                        // otherwise.
                        animation = 1;
                        break;
                }

                int childCount = children.Count;
                for (int i = 0; i < childCount; i++)
                    children[i].GotFocus();
            }
        }

        /// <summary>
        /// Called when this or a parent item is unselected
        /// For keyboard/gamepad controllers
        /// </summary>
        public virtual void LostFocus()
        {
            hasFocus = false;
            IsDirty = true;

            switch (type)
            {
                case MenuItemType.TYPE_BUTTON:
                    animation = 0;
                    break;
            }

            int childCount = children.Count;
            for (int i = 0; i < childCount; i++)
                children[i].LostFocus();
        }

        // convert fixed point to integer
        private int fxtoi(int n)
        {
            // Fixed-point values keep 8 fraction bits, so 768 becomes 3.
            return (n) >> 8;
        }

        // convert integer to fixed point
        private int itofx(int n)
        {
            // For example, 3 becomes 768.
            return (n) << 8;
        }

        public override string ToString()
        {
            return string.Format("MenuItem name:[{0}] image:[{1}]", name, this.img_name);
        }
    }
}
