using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

[assembly: InternalsVisibleTo("Tests")]

namespace ShuffleBowling
{
/// <summary>
/// The start: runs the game. The desktop lacks the phone's touch screen and Back key, so the
/// mouse stands in for the one and Escape for the other.
/// </summary>
public static class Program
{
	public static void Main()
	{
		// The phone runs an app from its own folder, where files such as TitleSpecificSettings.xml lie.
		Environment.CurrentDirectory = AppContext.BaseDirectory;
		using (EntryPoint game = new EntryPoint())
		{
			game.Components.Add(new PhoneHost(game));
			game.Run();
		}
	}
}

/// <summary>
/// Feeds the mouse into MonoGame's TouchPanel and Escape into GamePad One's Back button, where the
/// engine's TouchDevice and GamePadDevice read them. Components update in base.Update, before
/// XnaGame updates the shell, so each frame's input is in place when the engine polls.
/// </summary>
class PhoneHost : GameComponent
{
	// On the desktop nothing feeds the TouchPanel and it reports no touch screen; its own
	// internal entry points are used to do both.
	[UnsafeAccessor(UnsafeAccessorKind.Method, Name = "AddEvent")]
	static extern void AddEvent(TouchPanelState panel, int id, TouchLocationState state, Vector2 position, bool isMouse);
	[UnsafeAccessor(UnsafeAccessorKind.Field, Name = "Capabilities")]
	static extern ref TouchPanelCapabilities Capabilities(TouchPanelState panel);
	[UnsafeAccessor(UnsafeAccessorKind.Field, Name = "isConnected")]
	static extern ref bool IsConnected(ref TouchPanelCapabilities capabilities);
	[UnsafeAccessor(UnsafeAccessorKind.Field, Name = "maximumTouchCount")]
	static extern ref int MaximumTouchCount(ref TouchPanelCapabilities capabilities);

	// Back is a button of a virtual SDL game controller, which MonoGame opens as GamePad One.
	[DllImport("libSDL2-2.0.so.0")]
	static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
	[DllImport("libSDL2-2.0.so.0")]
	static extern IntPtr SDL_JoystickOpen(int deviceIndex);
	[DllImport("libSDL2-2.0.so.0")]
	static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
	const int SDL_JOYSTICK_TYPE_GAMECONTROLLER = 1, SDL_CONTROLLER_BUTTON_BACK = 4, SDL_CONTROLLER_BUTTON_MAX = 21;

	// Where the finger and Back are read each frame: the mouse and Escape. The tests feed their own.
	internal static Func<MouseState> ReadPointer = Mouse.GetState;
	internal static Func<bool> ReadBack = () => Keyboard.GetState().IsKeyDown(Keys.Escape);

	private TouchPanelState m_panel;
	private IntPtr m_controller;
	private bool m_wasDown;

	public PhoneHost(Microsoft.Xna.Framework.Game game) : base(game)
	{
		m_panel = TouchPanel.GetState(game.Window);
		m_panel.GetCapabilities();
		IsConnected(ref Capabilities(m_panel)) = true;
		MaximumTouchCount(ref Capabilities(m_panel)) = 1;
		m_controller = SDL_JoystickOpen(SDL_JoystickAttachVirtual(SDL_JOYSTICK_TYPE_GAMECONTROLLER, 6, SDL_CONTROLLER_BUTTON_MAX, 0));

		// Leaving the window is leaving the app: the phone then suspends it.
		game.Deactivated += (sender, args) => Microsoft.Phone.Shell.PhoneApplicationService.Current.Deactivate();
	}

	public override void Update(GameTime gameTime)
	{
		// The left button is a finger: Pressed when it goes down, Moved while held, Released when
		// it comes up. Each press is a new touch id, as on the phone.
		MouseState mouse = ReadPointer();
		bool down = mouse.LeftButton == ButtonState.Pressed;
		if (down || m_wasDown)
		{
			AddEvent(m_panel, 0, !m_wasDown ? TouchLocationState.Pressed : down ? TouchLocationState.Moved : TouchLocationState.Released, new Vector2(mouse.X, mouse.Y), false);
		}
		m_wasDown = down;

		// While the keyboard prompt is open, Escape belongs to it (it cancels the prompt).
		bool back = ReadBack() && !Guide.IsVisible;
		SDL_JoystickSetVirtualButton(m_controller, SDL_CONTROLLER_BUTTON_BACK, (byte)(back ? 1 : 0));
	}
}
}
