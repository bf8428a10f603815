/*
 * Shows the toaster item with the earned cash amount, hides it again after 1200, and plays the
 * kaching sound.
 */
using Microsoft.Xna.Framework;

using Noodles;
using Noodles.FengShui;
using Noodles.Rendering;
using Noodles.Game;

namespace ShuffleBowling.Menu
{
    public class ToastMenu : BowlingMenu
    {
        public ToastMenu(BowlingMenuSystem parent)
            : base(parent)
        {
        }

        public void ShowToast(int totalCash, int earnedCash)
        {
            MenuItem item = Items["toaster"];
            item.children["value"].text = earnedCash.ToString();
            item.Show(0);
            item.Hide(1200);
            BowlingShell.PlaySound("kaching", 1f);
        }
    }
}
