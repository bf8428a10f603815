/*
 * Marks a scoring region: a static prop with an integer Value that checks whether another prop's
 * position lies inside the zone's model bounds after the zone's transform is applied. Its physics
 * overrides add nothing to the physics space, so the zone only matters through that position
 * check.
 */
using BEPUphysics;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionTests;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Materials;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.PositionUpdating;
using Noodles;
using Noodles.Audio;
using Noodles.N3D;
using System;
using Math = Noodles.Math;

namespace ShuffleBowling.Game.Props
{
    public class GoalZone : StaticProp
    {
        public int Value;

        public GoalZone(string name)
            : base(name)
        {
        }

        public GoalZone(string name, N3DModel model, Vector3 position)
            : base(name, model, position)
        {
        }
        
        public bool ContainsProp(Prop prop)
        {
            BoundingBox box = Model.boundingBox;
            Matrix matrix = GetTransform();

            // Only the two stored corners are transformed, and a rotation or mirror can swap their
            // coordinates, so the per-axis Min and Max below rebuild an ordered box; for example,
            // a half turn about Y sends Min.X of -1 to 1 and Max.X of 1 to -1.
            box.Min = Vector3.Transform(box.Min, matrix);
            box.Max = Vector3.Transform(box.Max, matrix);

            Vector3 min = new Vector3
            {
                X = Math.Min(box.Min.X, box.Max.X),
                Y = Math.Min(box.Min.Y, box.Max.Y),
                Z = Math.Min(box.Min.Z, box.Max.Z)
            };
            Vector3 max = new Vector3
            {
                X = Math.Max(box.Min.X, box.Max.X),
                Y = Math.Max(box.Min.Y, box.Max.Y),
                Z = Math.Max(box.Min.Z, box.Max.Z)
            };

            // Y has no upper limit and its floor is lowered by 0.1, so a prop resting a little
            // below the zone's base still counts, however far above the zone it is.
            if (prop.Position.X >= min.X &&
                prop.Position.X <= max.X &&
                prop.Position.Y >= min.Y - 0.1f && //fixes tipping bug
                prop.Position.Z >= min.Z &&
                prop.Position.Z <= max.Z)
                return true;
            return false;
        }

        /// <summary>
        /// Reports false, and the two physics overrides below are empty, so this class leaves the
        /// zone out of the simulation.
        /// </summary>
        public override bool IsInSpace()
        {
            return false;
        }

        //Physics Engine Stuff
        public override void AddToSpace(Space space)
        {
        }

        public override void RemoveFromSpace()
        {
        }
    }
}
