using System.Collections.Generic;
using System.Reflection;
using BEPUphysics;
using ContentGen;
using Noodles.N3D;
using ShuffleBowling;
using ShuffleBowling.Game;
using ShuffleBowling.Game.Props;
using Xunit;

namespace Tests
{
	[Collection("Graphics")]
	public class PhysicsTests
	{
		// A wide flat table from z = 5 to z = -35 (top at y = 0, wound counter-clockwise seen from
		// above) and a wall across it at z = -30 facing the player.
		static N3DModel TableModel()
		{
			return Model(new float[] { -10, 0, 5, 10, 0, 5, 10, 0, -35, -10, 0, -35, -10, 0, -30, 10, 0, -30, 10, 2, -30, -10, 2, -30 },
				new ushort[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7 });
		}

		// Only the bounds of puck and pin models matter to the physics: a box of that size.
		static N3DModel BoxModel(float width, float height)
		{
			float w = width / 2;
			return Model(new float[] { -w, 0, -w, w, 0, -w, w, height, w, -w, height, w }, new ushort[] { 0, 1, 2, 0, 2, 3 });
		}

		static N3DModel Model(float[] positions, ushort[] indices)
		{
			PodWriter.Scene s = new PodWriter.Scene();
			s.Meshes.Add(new PodWriter.Mesh { Positions = positions, Indices = indices });
			s.Nodes.Add(new PodWriter.Node { Name = "mesh", Mesh = 0 });
			N3DPODModelUnits.SetUnits(0.1f);
			N3DModel model = new N3DModel();
			Assert.True(PodReader.ReadScenePODFromStream(model, new Noodles.IO.MemoryStream(PodWriter.Write(s)), false));
			model.CalculateBoundaries();
			return model;
		}

		// Records the collisions the props report to their game.
		class RecordingGame : BaseGame
		{
			public List<string> PuckHits = new List<string>();
			public List<string> PinHits = new List<string>();
			public float PuckPinForce;

			public RecordingGame() : base(null) { }
			public override void NewGame() { }
			public override bool IsAiming() { return false; }
			public override void HandleInput(Noodles.Game.GameTime gameTime) { }
			protected override void OnPuckFlicked() { }

			public override void OnPuckCollided(Puck puck, Prop prop, float force)
			{
				PuckHits.Add(prop.Name);
				if (prop.Name == "pin") PuckPinForce = force;
			}

			public override void OnPinCollided(Prop prop, Prop other, float force)
			{
				PinHits.Add(other.Name);
			}
		}

		[Fact]
		public void FlickedPuckSlowsKnocksPinOverAndStopsAtWall()
		{
			// The shell reads these from Data/config.xml when it loads.
			FieldInfo config = typeof(BowlingShell).GetField("m_configParameters", BindingFlags.NonPublic | BindingFlags.Static);
			object saved = config.GetValue(null);
			config.SetValue(null, new Dictionary<string, string> { { "physics_puck_mass", "1" }, { "physics_pin_mass", "0.5" } });
			try
			{
				RecordingGame game = new RecordingGame();
				Space space = new Space();
				space.ForceUpdater.Gravity = new Microsoft.Xna.Framework.Vector3(0, -9.81f, 0);
				space.TimeStepSettings.TimeStepDuration = 1f / 120f;
				space.TimeStepSettings.MaximumTimeStepsPerFrame = 5;

				StaticProp table = new StaticProp("table_collision", TableModel(), Noodles.Vector3.Zero) { Parent = game };
				table.KineticFriction = 0.05f;
				table.AddToSpace(space);
				Puck puck = new Puck("puck", BoxModel(1f, 0.3f), new Noodles.Vector3(0, 0.1f, 0), 0f) { Parent = game };
				puck.KineticFriction = 0.05f;
				puck.AddToSpace(space);
				// Off the puck's line, so the puck knocks it aside instead of pushing it along.
				Pin pin = new Pin("pin", BoxModel(0.4f, 1.2f), new Noodles.Vector3(0.45f, 0.62f, -12)) { Parent = game };
				pin.Position = new Noodles.Vector3(0.45f, 0.62f, -12);
				pin.AddToSpace(space);

				for (int i = 0; i < 30; i++)
					space.Update(1f / 60f);
				Assert.True(pin.IsUp());

				puck.Velocity = new Noodles.Vector3(0, 0, -14f);
				float speedBefore = 0, speedLater = 0;
				for (int frame = 0; frame < 60 * 8; frame++)
				{
					puck.OnBeforeUpdated();
					space.Update(1f / 60f);
					if (frame == 5) speedBefore = puck.Velocity.Length();
					if (frame == 35) speedLater = puck.Velocity.Length();
				}

				// Friction slows it before it reaches the pin (about 0.5 s apart at 14 m/s).
				Assert.InRange(speedBefore - speedLater, 0.2f, 1.5f);
				Assert.False(pin.IsUp());
				Assert.Contains("pin", game.PuckHits);
				Assert.Contains("puck", game.PinHits);
				Assert.True(game.PuckPinForce > 0f);
				// At rest against the wall, not through it.
				Assert.True(puck.Velocity.Length() < 0.05f);
				Assert.InRange(puck.Position.Z, -29.6f, -29f);
			}
			finally
			{
				config.SetValue(null, saved);
			}
		}
	}
}
