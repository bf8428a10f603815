/*
 * Reads one XNA gamepad for a fixed player and keeps the current and previous snapshots, so
 * callers can ask whether a button is held and whether it went down this frame. Initialize takes
 * the first snapshot. Update, called once per frame, moves the current snapshot into the previous
 * one before polling again. Buttons is the engine's own enum, translated to XNA button values
 * through a switch.
 */
using System;

using Noodles.Game;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Noodles.Input
{
	public class GamePadDevice : InputDevice
	{
		/// <summary>
		/// The index is cast directly to PlayerIndex, which numbers players from 0.
		/// </summary>
		internal GamePadDevice(int index)
        {
            m_playerIndex = (PlayerIndex)index;
		}
		
		/// <summary>
		/// Uses sequential values, not XNA's bit-flag values, so conversion goes through Convert
		/// instead of a cast.
		/// </summary>
		public enum Buttons
		{
			X,
			A,
			B, 
			Y,
			Start,
			Back, 
			DPadUp, 
			DPadDown, 
			DPadLeft, 
			DPadRight,
			LeftTrigger,
			RightTrigger,
			Unknown
		};
		
		/// <summary>
		/// Both snapshots start out equal, so a button already held at startup does not count as
		/// pressed on the first frame.
		/// </summary>
		public override void Initialize ()
		{
            prevState = GamePad.GetState(m_playerIndex);
            currState = prevState;
		}
		
		public override bool IsConnected ()
		{
			return currState.IsConnected;
		}
		
		/// <summary>
		/// A second call in the same frame would make the previous snapshot the one just taken, so
		/// WasPressed would miss a press seen by the first call.
		/// </summary>
		public override void Update (Noodles.Game.GameTime gameTime)
		{
            prevState = currState;
            currState = GamePad.GetState(m_playerIndex);
		}
		

		public bool IsDown(Buttons button)
        {
            return currState.IsButtonDown(Convert(button));
		}
		
		/// <summary>
		/// True only on the update where the button changes from up to down; while it stays held,
		/// this returns false.
		/// </summary>
		public bool WasPressed(Buttons button)
        {
            return IsDown(button) && prevState.IsButtonUp(Convert(button));
		}
        

        /// <summary>
        /// Any XNA button without a case maps to Buttons.Unknown.
        /// </summary>
        private Buttons Convert(Microsoft.Xna.Framework.Input.Buttons button)
        {
            switch (button)
            {
                case Microsoft.Xna.Framework.Input.Buttons.A:
                    return Buttons.A;
                case Microsoft.Xna.Framework.Input.Buttons.B:
                    return Buttons.B;
                case Microsoft.Xna.Framework.Input.Buttons.X:
                    return Buttons.X;
                case Microsoft.Xna.Framework.Input.Buttons.Y:
                    return Buttons.Y;
                case Microsoft.Xna.Framework.Input.Buttons.Back:
                    return Buttons.Back;
                case Microsoft.Xna.Framework.Input.Buttons.Start:
                    return Buttons.Start;
                case Microsoft.Xna.Framework.Input.Buttons.DPadUp:
                    return Buttons.DPadUp;
                case Microsoft.Xna.Framework.Input.Buttons.DPadDown:
                    return Buttons.DPadDown;
                case Microsoft.Xna.Framework.Input.Buttons.DPadLeft:
                    return Buttons.DPadLeft;
                case Microsoft.Xna.Framework.Input.Buttons.DPadRight:
                    return Buttons.DPadRight;
                case Microsoft.Xna.Framework.Input.Buttons.LeftTrigger:
                    return Buttons.LeftTrigger;
                case Microsoft.Xna.Framework.Input.Buttons.RightTrigger:
                    return Buttons.RightTrigger;
                default:
                    return Buttons.Unknown;
            }
        }

        /// <summary>
        /// Buttons.Unknown, or any value without a case, queries XNA's BigButton.
        /// </summary>
        private Microsoft.Xna.Framework.Input.Buttons Convert(Buttons button)
        {
            switch (button)
            {
                case Buttons.A:
                    return Microsoft.Xna.Framework.Input.Buttons.A;
                case Buttons.B:
                    return Microsoft.Xna.Framework.Input.Buttons.B;
                case Buttons.X:
                    return Microsoft.Xna.Framework.Input.Buttons.X;
                case Buttons.Y:
                    return Microsoft.Xna.Framework.Input.Buttons.Y;
                case Buttons.Back:
                    return Microsoft.Xna.Framework.Input.Buttons.Back;
                case Buttons.Start:
                    return Microsoft.Xna.Framework.Input.Buttons.Start;
                case Buttons.DPadDown:
                    return Microsoft.Xna.Framework.Input.Buttons.DPadDown;
                case Buttons.DPadLeft:
                    return Microsoft.Xna.Framework.Input.Buttons.DPadLeft;
                case Buttons.DPadRight:
                    return Microsoft.Xna.Framework.Input.Buttons.DPadRight;
                case Buttons.DPadUp:
                    return Microsoft.Xna.Framework.Input.Buttons.DPadUp;
                case Buttons.LeftTrigger:
                    return Microsoft.Xna.Framework.Input.Buttons.LeftTrigger;
                case Buttons.RightTrigger:
                    return Microsoft.Xna.Framework.Input.Buttons.RightTrigger;
                default:
                    return Microsoft.Xna.Framework.Input.Buttons.BigButton;
            }
        }

		private GamePadState prevState;
        private GamePadState currState;
        private PlayerIndex m_playerIndex;
	}
}
