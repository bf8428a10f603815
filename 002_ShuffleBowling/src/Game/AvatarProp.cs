using Microsoft.Xna.Framework.GamerServices;
using Noodles;
using Noodles.Game;
using Noodles.N3D;

namespace ShuffleBowling.Game
{
	/// <summary>
	/// The player's figure standing in the room beside the table. The model "Models/avatar" holds
	/// the animations one after another, each taking an equal share of its frames, in the order of
	/// the Animation values; a model without frames stands still.
	/// </summary>
	public class AvatarProp
	{
		public enum Animation
		{
			Idle,
			Celebrate,
			Clap,
			Yawn,
			Cry
		}

		private const int NUM_ANIMATIONS = 5;
		private const float FRAMES_PER_SECOND = 30.0f;

		private N3DModel m_model;
		private Animation m_animation;
		private float m_frame;

		public Vector3 Position;
		public float Facing;

		public AvatarProp()
		{
			m_model = N3DModel.Create("Models/avatar");
			SetAnimation(Animation.Idle);
		}

		/// <summary>
		/// A signed-in gamer gets the same figure; the gamer's own avatar is not available here.
		/// </summary>
		public AvatarProp(SignedInGamer gamer)
			: this()
		{
		}

		public void SetAnimation(Animation animation)
		{
			m_animation = animation;
			m_frame = 0;
		}

		/// <summary>
		/// Loops the current animation's share of the frames.
		/// </summary>
		public void Update(GameTime gameTime)
		{
			float length = m_model.GetNumFrames() / NUM_ANIMATIONS;
			m_frame += FRAMES_PER_SECOND * gameTime.ElapsedGameTime() / 1000.0f;
			if (m_frame >= length)
			{
				m_frame = 0;
			}
			m_model.SetFrame((int)m_animation * length + m_frame);
		}

		public void Render()
		{
			Matrix transform = Matrix.CreateMatrix(new Vector3(0, Facing, 0), new Vector3(1, 1, 1), Position);
			Renderer.DrawModel(m_model, m_model, transform);
		}
	}
}
