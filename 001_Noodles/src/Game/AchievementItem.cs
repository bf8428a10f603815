using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Noodles.Rendering;

namespace Noodles.Game
{
    /// <summary>
    /// One achievement as the menus show it. ForceEarned marks one earned offline that the server
    /// does not know of yet.
    /// </summary>
    public class AchievementItem
    {
        private Achievement m_achievement;

        public bool ForceEarned;
        public Image Image;

        public AchievementItem(Achievement achievement)
        {
            m_achievement = achievement;
        }

        public void CreateImage(GraphicsDevice device)
        {
            Image = Image.GetImage(new Noodles.IO.FileStream(m_achievement.GetPicture()), 1.0f);
        }

        public bool IsEarned
        {
            get { return m_achievement.IsEarned || ForceEarned; }
        }

        public string Name
        {
            get { return m_achievement.Name; }
        }

        public string Description
        {
            get { return m_achievement.Description; }
        }

        public int GamerScore
        {
            get { return m_achievement.GamerScore; }
        }
    }
}
