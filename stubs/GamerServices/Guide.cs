// Stands in for Microsoft.Xna.Framework.GamerServices.Guide (XNA 4.0 on Windows Phone 7): the
// phone's system prompts and licence state. No licence can be bought on this machine, so the game
// runs in trial. Message boxes close at once with no button pressed. The keyboard prompt takes
// what is typed on the desktop keyboard until Enter (Escape cancels).
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public static class Guide
    {
        // Unpaid: trial. Only a caller setting SimulateTrialMode changes the answer.
        private static bool m_isTrialMode = true;

        // The game whose window takes the keyboard prompt's typing (set by GamerServicesComponent)
        internal static Game m_game;

        // The open keyboard prompt, if any
        private static GuideAsyncResult m_keyboardResult;
        private static AsyncCallback m_keyboardCallback;
        private static StringBuilder m_keyboardText;

        public static bool SimulateTrialMode
        {
            get { return m_isTrialMode; }
            set { m_isTrialMode = value; }
        }

        public static bool IsTrialMode
        {
            get { return m_isTrialMode; }
        }

        // True only while the keyboard prompt is open; message boxes are never on screen.
        public static bool IsVisible
        {
            get { return m_keyboardResult != null; }
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            // Closed at once without a button: EndShowMessageBox gives null.
            GuideAsyncResult result = new GuideAsyncResult(state);
            result.Complete(null, true);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((GuideAsyncResult)result).Result;
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            // No marketplace here; nothing is shown.
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            m_keyboardResult = new GuideAsyncResult(state);
            m_keyboardCallback = callback;
            m_keyboardText = new StringBuilder(defaultText ?? "");
            m_game.Window.TextInput += Window_TextInput;
            m_game.Window.KeyUp += Window_KeyUp;
            return m_keyboardResult;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return (string)((GuideAsyncResult)result).Result;
        }

        private static void Window_TextInput(object sender, TextInputEventArgs e)
        {
            if (e.Key == Keys.Enter)
            {
                FinishKeyboardInput(m_keyboardText.ToString());
            }
            else if (e.Key == Keys.Back)
            {
                if (m_keyboardText.Length > 0)
                {
                    m_keyboardText.Length--;
                }
            }
            else if (!char.IsControl(e.Character))
            {
                m_keyboardText.Append(e.Character);
            }
        }

        private static void Window_KeyUp(object sender, InputKeyEventArgs e)
        {
            // Cancelled when Escape is let go, so the key is no longer down once the prompt has
            // gone and the host does not take it for a second press of Back.
            if (e.Key == Keys.Escape)
            {
                FinishKeyboardInput(null);
            }
        }

        private static void FinishKeyboardInput(string text)
        {
            GuideAsyncResult result = m_keyboardResult;
            AsyncCallback callback = m_keyboardCallback;
            m_game.Window.TextInput -= Window_TextInput;
            m_game.Window.KeyUp -= Window_KeyUp;
            m_keyboardResult = null;
            m_keyboardCallback = null;

            result.Complete(text, false);
            if (callback != null)
            {
                callback(result);
            }
        }
    }

    // The IAsyncResult the Guide hands out; Result is what the End call returns.
    internal class GuideAsyncResult : IAsyncResult
    {
        private ManualResetEvent m_waitHandle = new ManualResetEvent(false);

        public GuideAsyncResult(object state)
        {
            AsyncState = state;
        }

        public object Result { get; private set; }
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return m_waitHandle; } }
        public bool CompletedSynchronously { get; private set; }
        public bool IsCompleted { get; private set; }

        public void Complete(object result, bool synchronously)
        {
            Result = result;
            CompletedSynchronously = synchronously;
            IsCompleted = true;
            m_waitHandle.Set();
        }
    }
}
