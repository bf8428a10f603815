using System;

namespace Noodles.FengShui
{
    // The numbers below are the ones the menu data carries (MenuItem.SetValue casts IntValue to
    // these types), and tools/ContentGen/MenuWriter.cs writes the same numbers.

    /// <summary>
    /// Which input an item answers to. The data stores control_style one below the value
    /// (MenuItem.SetValue adds 1), so a stored 0 is MOUSE.
    /// </summary>
    [Flags]
    public enum MenuControlStyle
    {
        MOUSE = 1,
        GAMEPAD = 2,
        ANY = MOUSE | GAMEPAD
    }

    public enum MenuItemType
    {
        TYPE_PLACEMENT = 0,
        TYPE_IMAGE = 1,
        TYPE_PACKED = 2,
        TYPE_BUTTON = 3,
        TYPE_TEXT = 4,
        TYPE_MARQUEE_TEXT = 5,
        TYPE_WRAPPED_TEXT = 6,

        // The game's name for an item that shows an image set by code (AchievementMenu).
        Label = TYPE_IMAGE
    }

    public enum MenuItemState
    {
        STATE_IDLE = 0,
        STATE_TRANSITION_IN = 1,
        STATE_TRANSITION_OUT = 2,
        STATE_TRANSITIONING = 3,

        // The game's names for the idle state: an item is idle once its transition (in, out or a
        // TransitionTo) has finished. Hidden is read together with !visible, after a hide.
        Hold = STATE_IDLE,
        Hidden = STATE_IDLE,
        Active = STATE_IDLE,
        Normal = STATE_IDLE
    }

    public enum TransitionEffect
    {
        FADE = 0,
        SLIDE = 1,
        EASE = 2,
        EASE_BEGIN = 3,
        EASE_END = 4,
        BOUNCE_BEGIN = 5,
        BOUNCE_END = 6,

        // The game's name for the linear slide (LeaderboardsMenu).
        SlideOff = SLIDE
    }

    public enum TransitionStyle
    {
        TRANSITION_NONE = 0,
        TRANSITION_SLIDE_UP = 1,
        TRANSITION_SLIDE_DOWN = 2,
        TRANSITION_SLIDE_LEFT = 3,
        TRANSITION_SLIDE_RIGHT = 4,
        TRANSITION_EASE_UP = 5,
        TRANSITION_EASE_DOWN = 6,
        TRANSITION_EASE_LEFT = 7,
        TRANSITION_EASE_RIGHT = 8,
        TRANSITION_BOUNCE_UP = 9,
        TRANSITION_BOUNCE_DOWN = 10,
        TRANSITION_BOUNCE_LEFT = 11,
        TRANSITION_BOUNCE_RIGHT = 12,
        TRANSITION_FADE = 13
    }

    public enum AnimationStyle
    {
        ANIM_NORMAL = 0,
        ANIM_REVERSE = 1
    }

    /// <summary>
    /// Menu.state holds one of the Menu.STATE_* ints. The game and MenuSystem compare it with
    /// these names, which mean the idle state (the menu's transition has finished).
    /// </summary>
    public static class MenuState
    {
        public const int VISIBLE = Menu.STATE_IDLE;
        public const int Active = Menu.STATE_IDLE;
    }
}
