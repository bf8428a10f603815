using System;
using System.IO;
using System.Reflection;
using ContentGen;
using Microsoft.Xna.Framework;
using Noodles.Font;
using Noodles.IO;
using Noodles.N3D;
using ShuffleBowling;
using ShuffleBowling.Game;
using ShuffleBowling.Game.Props;
using Xunit;

namespace Tests
{
	// The game's rules through its own classes: bowling frames, shuffleboard zones, a saved game
	// taken up again, and the stars and cash at the end of a challenge level.
	[Collection("Graphics")]
	public class GameRulesTests
	{
		// Ten frames linked as BowlingGame links them: nine of two balls, the last of three.
		static BowlingFrame[] Line()
		{
			BowlingFrame[] frames = new BowlingFrame[10];
			for (int i = 0; i < 10; i++)
			{
				frames[i] = new BowlingFrame(i < 9 ? 2 : 3) { Index = i };
				if (i > 0)
				{
					frames[i].PreviousFrame = frames[i - 1];
					frames[i - 1].NextFrame = frames[i];
				}
			}
			return frames;
		}

		[Fact]
		public void BowlingFramesScoreStrikesSparesAndTheTenthFrame()
		{
			BowlingFrame[] f = Line();

			// A strike waits for its two bonus balls, a spare for one.
			f[0].AddScore(10);
			Assert.True(f[0].IsStrike && f[0].IsComplete);
			Assert.Equal(-1, f[0].FrameTotal);
			f[1].AddScore(7);
			f[1].AddScore(3);
			Assert.True(f[1].IsSpare);
			Assert.Equal(20, f[0].FrameTotal);
			Assert.Equal(-1, f[1].FrameTotal);
			// A frame still waiting holds the running total back.
			Assert.Equal(-1, f[1].Total);
			f[2].AddScore(4);
			f[2].AddScore(2);
			Assert.Equal(14, f[1].FrameTotal);
			Assert.Equal(40, f[2].Total);

			for (int i = 3; i < 9; i++)
			{
				f[i].AddScore(0);
				f[i].AddScore(0);
			}

			// The tenth frame: a strike there earns two more balls in the same frame; an open
			// tenth frame ends after two.
			f[9].AddScore(10);
			Assert.False(f[9].IsComplete);
			f[9].AddScore(10);
			f[9].AddScore(10);
			Assert.True(f[9].IsComplete);
			Assert.False(f[9].AddScore(5));
			Assert.Equal(70, f[9].Total);

			BowlingFrame[] open = Line();
			open[9].AddScore(3);
			open[9].AddScore(4);
			Assert.True(open[9].IsComplete);
		}

		// The table's point1..point4 nodes along the lane (the player end is +Z).
		static N3DModel TableWithPoints()
		{
			PodWriter.Scene s = new PodWriter.Scene();
			s.Meshes.Add(new PodWriter.Mesh { Positions = new float[] { -2.5f, 7, 26, 2.5f, 7, 26, 2.5f, 7, -31.5f }, Indices = new ushort[] { 0, 1, 2 } });
			s.Nodes.Add(new PodWriter.Node { Name = "top", Mesh = 0 });
			float[] z = { -22f, -25f, -28f, -30.9f };
			for (int i = 0; i < 4; i++)
			{
				s.Nodes.Add(new PodWriter.Node { Name = "point" + (i + 1), Position = new float[] { 0, 7, z[i] } });
			}
			N3DPODModelUnits.SetUnits(0.1f);
			N3DModel model = new N3DModel();
			Assert.True(PodReader.ReadScenePODFromStream(model, new Noodles.IO.MemoryStream(PodWriter.Write(s)), false));
			model.CalculateBoundaries();
			return model;
		}

		[Fact]
		public void ShufflePuckScoresByTheZoneItStopsIn()
		{
			N3DModel saved = BowlingShell.TableSurface;
			BowlingShell.TableSurface = TableWithPoints();
			try
			{
				ShuffleGame game = new ShuffleGame(null);
				Func<float, float, int> value = (y, z) => game.GetPuckValue(new Prop() { Position = new Noodles.Vector3(0, y, z) });

				Assert.Equal(0, value(7, -20f));
				Assert.Equal(1, value(7, -23f));
				Assert.Equal(2, value(7, -26f));
				Assert.Equal(3, value(7, -29f));
				// past point4 to the edge: the hanger
				Assert.Equal(4, value(7, -31.2f));
				// fallen off the table
				Assert.Equal(-1, value(-1, -29f));
			}
			finally
			{
				BowlingShell.TableSurface = saved;
			}
		}

		[Fact]
		public void SavedShuffleGameContinuesWhereItWasLeft()
		{
			using (Host host = new Host())
			{
				ShuffleGame game = new ShuffleGame(null);
				game.Initialize();
				game.NewGame();
				game.StartNewGame();
				Assert.True(PersistentSettings.GetBool("saved_game"));
				Assert.Equal((int)GameMode.Shuffleboard, PersistentSettings.GetInt("saved_game_mode"));

				// round 3, one puck resting in the 3-point zone, then the app is suspended
				game.Round = 3;
				Puck puck = (Puck)game.CreateProp("puck");
				Noodles.Vector3 spot = new Noodles.Vector3(0.5f, 7.1f, -29f);
				puck.Position = spot;
				puck.StartingPosition = spot;
				puck.AddToSpace(game.Space);
				game.Pucks.Add(puck);
				game.ForceSave();
				game.Destroy();

				ShuffleGame resumed = new ShuffleGame(null);
				resumed.Initialize();
				resumed.LoadState();

				Assert.Equal(3, resumed.Round);
				Assert.Single(resumed.Pucks);
				Assert.Equal(-29f, resumed.Pucks[0].StartingPosition.Z);
				Assert.Equal(3, resumed.GetPuckValue(resumed.Pucks[0]));
				Assert.Equal(GameState.Aiming, resumed.State);
			}
		}

		[Fact]
		public void ChallengeLevelEndsWithItsStarsAndCash()
		{
			using (Host host = new Host())
			{
				PersistentSettings.SetInt32("cash", 100);
				PuzzleGame game = new PuzzleGame(null);
				game.Initialize();
				game.NewGame();
				game.LoadConfig("1-4");
				game.StartNewGame();
				bool finished = false;
				game.GameFinished += () => finished = true;

				// The last puck rests in the level's 3-point zone (zone3 at 0, -29) and the round
				// is counted.
				Puck puck = (Puck)game.CreateProp("puck");
				Noodles.Vector3 spot = new Noodles.Vector3(0f, 7.1f, -29f);
				puck.Position = spot;
				puck.StartingPosition = spot;
				puck.AddToSpace(game.Space);
				game.Pucks.Add(puck);
				game.IsReady = true;
				game.State = GameState.Scoring;

				Noodles.Game.GameTime frame = new Noodles.Game.GameTime();
				frame.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(33)));
				for (int i = 0; i < 90 && !finished; i++)
				{
					// as the frame before was drawn: drawing takes each prop's transform
					for (int p = 0; p < game.Props.Count(); p++)
					{
						game.Props[p].GetTransform();
					}
					game.Update(frame);
				}

				Assert.True(finished);
				Assert.Equal(3, game.Score);
				Assert.Equal(1, game.Stars);
				Assert.Equal(6, game.PointsNeeded);
				Assert.Equal(1, PersistentSettings.GetInt("1-4"));
				// 50 for the 3-point zone, then the score times challenge_cash_multiplier (2)
				Assert.Equal(100 + 50 + 3 * 2, PersistentSettings.GetInt("cash"));
				Assert.False(PersistentSettings.GetBool("saved_game"));
			}
		}

		// A graphics device, the generated content, fresh storage and settings, and the shell's
		// shared models, config and toast menu, as the shell's loading leaves them.
		class Host : TestHost
		{
			BowlingShell m_shell;

			public Host()
			{
				GenerateContent();
				LoadFonts();

				string storage = Path.Combine(Path.GetTempPath(), "GameRulesTests-" + Guid.NewGuid().ToString("N"));
				Environment.SetEnvironmentVariable("NOODLES_STORAGE", storage);
				PersistentStorage.Initialize(m_shell);
				PersistentSettings.Initialize(m_shell);
				BowlingShell.ResetPrefs();
				// no sound device here
				PersistentSettings.SetBool("sound", false);

				typeof(BowlingShell).GetField("m_configParameters", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null,
					new System.Collections.Generic.Dictionary<string, string>
					{
						{ "physics_puck_mass", "1" }, { "physics_pin_mass", "0.6" },
						{ "one_star_threshold", "3" }, { "two_star_threshold", "6" }, { "three_star_threshold", "9" },
						{ "zone_1_value", "1" }, { "zone_2_value", "2" }, { "zone_3_value", "3" }, { "coin_score_value", "1" },
						{ "challenge_cash_multiplier", "2" }
					});
				typeof(BowlingShell).GetField("m_menu", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_shell,
					new BowlingMenuSystem(m_shell, 480, 800, new Noodles.Collections.Dictionary<string, string>()));
				typeof(BowlingShell).GetProperty("Avatars").SetValue(null, new Noodles.Collections.List<AvatarProp>());

				N3DPODModelUnits.SetUnits(0.1f);
				BowlingShell.TableSurface = N3DModel.Create("Models/table");
				BowlingShell.SkyModel = N3DModel.Create("Models/sky");
				BowlingShell.PinModel = N3DModel.Create("Models/pin");
				BowlingShell.PuckModel = N3DModel.Create("Models/puck");
				BaseGame.LoadContent();
			}

			public override Noodles.Game.NoodlesGame CreateShell()
			{
				m_shell = new BowlingShell("GameRulesTests");
				return m_shell;
			}
		}
	}
}
