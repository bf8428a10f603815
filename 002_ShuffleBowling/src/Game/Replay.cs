using Noodles.Collections;
using Noodles.Game;
using ShuffleBowling.Game.Props;

namespace ShuffleBowling.Game
{
	/// <summary>
	/// Records the state of every prop (and the active puck) each frame while recording, and
	/// plays the frames back at TimeScale speed. Playback ends in Stopped.
	/// </summary>
	public class Replay
	{
		public enum ReplayState
		{
			Stopped,
			Recording,
			Playing
		}

		private class Frame
		{
			public float Time;
			public ReplayPropState[] States;
		}

		private List<Frame> m_frames;
		private List<Prop> m_props;
		private float m_recordTime;
		private float m_playTime;
		private int m_frameIndex;

		public ReplayState State { get; private set; }
		public float TimeScale { get; set; }

		public Replay()
		{
			m_frames = new List<Frame>();
			State = ReplayState.Stopped;
			TimeScale = 1.0f;
		}

		public void BeginRecord()
		{
			Clear();
			State = ReplayState.Recording;
		}

		public void StopRecording()
		{
			if (State == ReplayState.Recording)
			{
				State = ReplayState.Stopped;
			}
		}

		public void Play()
		{
			Reset();
			State = ReplayState.Playing;
		}

		public void Stop()
		{
			State = ReplayState.Stopped;
		}

		public void Clear()
		{
			m_frames.Clear();
			m_props = null;
			m_recordTime = 0;
			Reset();
		}

		/// <summary>
		/// Rewinds to the first frame for another playback.
		/// </summary>
		public void Reset()
		{
			m_playTime = 0;
			m_frameIndex = 0;
		}

		public void Update(BaseGame game, GameTime gameTime)
		{
			float dt = gameTime.ElapsedGameTime() / 1000.0f;

			switch (State)
			{
				case ReplayState.Recording:
				{
					// The props are taken when the first frame is recorded, so a puck added to
					// the props later is not recorded twice.
					if (m_props == null)
					{
						m_props = new List<Prop>();
						m_props.AddRange(game.Props);
						if (game.ActivePuck != null && !m_props.Contains(game.ActivePuck))
						{
							m_props.Add(game.ActivePuck);
						}
					}

					Frame frame = new Frame();
					frame.Time = m_recordTime;
					frame.States = new ReplayPropState[m_props.Count()];
					for (int i = 0; i < m_props.Count(); ++i)
					{
						frame.States[i] = m_props[i].GetState();
					}
					m_frames.Add(frame);
					m_recordTime += dt;
					break;
				}
				case ReplayState.Playing:
				{
					if (m_frames.Count() == 0)
					{
						State = ReplayState.Stopped;
						break;
					}

					m_playTime += dt * TimeScale;
					while (m_frameIndex < m_frames.Count() - 1 && m_frames[m_frameIndex + 1].Time <= m_playTime)
					{
						++m_frameIndex;
					}

					Frame frame = m_frames[m_frameIndex];
					for (int i = 0; i < frame.States.Length; ++i)
					{
						m_props[i].ApplyState(frame.States[i]);
					}

					if (m_frameIndex >= m_frames.Count() - 1)
					{
						State = ReplayState.Stopped;
					}
					break;
				}
			}
		}
	}
}
