using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Noodles.Input
{
    /// <summary>
    /// Receives the typed text, or null when the prompt was cancelled.
    /// </summary>
    public delegate void KeyboardFinished(string text);

    /// <summary>
    /// The text prompt over Guide.BeginShowKeyboardInput.
    /// </summary>
    public static class KeyboardDevice
    {
        public static void Show(string title, string description, string defaultText, KeyboardFinished onDone)
        {
            Guide.BeginShowKeyboardInput(PlayerIndex.One, title, description, defaultText ?? "", delegate(IAsyncResult result)
            {
                onDone(Guide.EndShowKeyboardInput(result));
            }, null);
        }
    }
}
