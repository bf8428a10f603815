/*
 * Tracks touches from the platform touch panel in its own TouchCollection, keyed by touch id. Each
 * Update first drops tracked touches whose ids the panel no longer reports. It then either updates
 * the tracked entry for every reported touch, keeping the previous position and state, or adds a
 * new entry stamped with the current game time. GetState returns that same collection, so callers
 * see it change on the next Update.
 */
using MsTouchPanel = Microsoft.Xna.Framework.Input.Touch.TouchPanel;
using MsTouchCollection = Microsoft.Xna.Framework.Input.Touch.TouchCollection;
using MsTouchLocationState = Microsoft.Xna.Framework.Input.Touch.TouchLocationState;

namespace Noodles.Input {
    public class TouchDevice : InputDevice {
        private TouchCollection m_currState;

        internal TouchDevice() {
            m_currState = new TouchCollection();
        }

        public override void Initialize() {
        }

        public override bool IsConnected() {
            return MsTouchPanel.GetCapabilities().IsConnected;
        }

        public int MaximumTouchCount() {
            return MsTouchPanel.GetCapabilities().MaximumTouchCount;
        }

        /// <summary>
        /// Any platform state other than pressed, moved or released becomes Invalid.
        /// </summary>
        internal TouchState ConvertFrom(MsTouchLocationState state) {
            switch (state) {
                case MsTouchLocationState.Pressed:
                    return TouchState.Pressed;
                case MsTouchLocationState.Moved:
                    return TouchState.Moved;
                case MsTouchLocationState.Released:
                    return TouchState.Released;
                default:
                    return TouchState.Invalid;
            }
        }

        public override void Update(Noodles.Game.GameTime gameTime) {
            MsTouchCollection touches = MsTouchPanel.GetState();
            // The index steps back after each removal so that the entry shifting into the removed
            // slot is not skipped.
            for (int i = 0; i < m_currState.Count(); i++) {
                TouchLocation currentTouch = m_currState.Get(i);
                Microsoft.Xna.Framework.Input.Touch.TouchLocation foundTouch;
                if (!touches.FindById(currentTouch.Id, out foundTouch)) {
                    m_currState.Remove(currentTouch.Id);
                    i--;
                }
            }
            for (int i = 0; i < touches.Count; i++) {
                Microsoft.Xna.Framework.Input.Touch.TouchLocation touch = touches[i];
                TouchLocation currentTouch = m_currState.FindById(touch.Id);
                // An entry counts as tracked when FindById returns a state other than Invalid; the
                // changed entry is then written back with Set.
                if (currentTouch.State != TouchState.Invalid) {
                    currentTouch.PreviousX = currentTouch.X;
                    currentTouch.PreviousY = currentTouch.Y;
                    currentTouch.PreviousState = currentTouch.State;
                    currentTouch.X = touch.Position.X;
                    currentTouch.Y = touch.Position.Y;
                    currentTouch.State = ConvertFrom(touch.State);
                    m_currState.Set(currentTouch);
                } else {
                    // Time is set only here, when a touch is first seen, and later updates leave
                    // it unchanged.
                    TouchLocation newTouch = new TouchLocation() {
                        X = touch.Position.X,
                        Y = touch.Position.Y,
                        Id = touch.Id,
                        State = ConvertFrom(touch.State),
                        Time = gameTime.TotalGameTime(),
                        PreviousState = TouchState.Invalid
                    };
                    m_currState.Add(newTouch);
                }
            }
        }

        public TouchCollection GetState() {
            return m_currState;
        }
    }
}
