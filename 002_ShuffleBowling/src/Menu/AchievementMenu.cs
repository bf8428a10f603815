/*
 * Builds the achievement list screen. After the layout loads, it keeps the scrollbox and the
 * scrollbox's first child as a template. Each Initialize clears the box and clones the template
 * once per achievement, stacking the clones vertically. It also adds up earned and total counts
 * and gamerscore for the two summary labels. HasLoaded must run before Initialize, because
 * Initialize uses the references that HasLoaded stores.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Noodles;
using Noodles.FengShui;
using Noodles.Game;
using Noodles.N3D;
using Color = Noodles.Color;

namespace ShuffleBowling.Menu
{
    public class AchievementMenu : BowlingMenu
    {
        MenuItem m_scrollbox;
        MenuItem m_baseItem;

		public AchievementMenu(BowlingMenuSystem parent) : base(parent)
        {
        }

        public override void HasLoaded()
        {
            base.HasLoaded();

            m_scrollbox = Items["scrollbox"];
            // The template is stored here, before Initialize clears the children, so it is still
            // available for cloning after it leaves the scrollbox.
            m_baseItem = m_scrollbox.children[0];
        }

        public override void Initialize()
        {
            base.Initialize();
            m_scrollbox.children.Clear();

            int score = 0, cscore = 0, unlocked = 0;

            int achievementCount = XnaGame.Achievements.Count();
            for (int i = 0; i < achievementCount; i++)
            {
                AchievementItem obj = XnaGame.Achievements[i];

                score += obj.GamerScore;

                if (obj.IsEarned)
                {
                    unlocked++;
                    cscore += obj.GamerScore;
                }

                MenuItem item = m_baseItem.Clone(this);
                InitializeAchievement(item, obj);

                item.visible = true;
                // Each clone starts 12 units below the content measured so far. Measure, after the
                // add, refreshes that height for the next clone.
                item.y = m_scrollbox.contentSizeHeight + 12;

                m_scrollbox.children.Add(item);
                m_scrollbox.Measure();
            }
            
            // With no achievements the box stays empty and the error element is shown, while both
            // labels still read zero of zero.
            if (achievementCount == 0)
                Show("error");

            m_scrollbox.Prepare();

            // Each label's localized text is a format string, filled with the earned and total
            // figures counted in the loop.
            Items["achievements"].text = string.Format(BowlingShell.Text[Items["achievements"].text_key], unlocked, achievementCount);
            Items["achievements"].Prepare();
            Items["gamerscore"].text = string.Format(BowlingShell.Text[Items["gamerscore"].text_key], cscore, score);
            Items["gamerscore"].Prepare();
        }

        void InitializeAchievement(MenuItem item, AchievementItem ach)
        {
            item.children["name"].text = ach.Name;
            item.children["description"].text = ach.Description;
            item.children["image"].image = ach.Image;
            item.children["gamerscore"].text = ach.GamerScore + " g";
            item.children["image"].type = MenuItemType.Label;
            // Unearned entries are drawn at half opacity, 128 of 255.
            item.alpha = ach.IsEarned ? 255 : 128;
        }
    }
}
