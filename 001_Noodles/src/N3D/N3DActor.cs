/*
 * Static scene management for actors: updating, sorting by transparency and camera distance,
 * drawing in opaque and translucent passes, and finding or removing actors by name. Roots live in
 * ActorDrawList and each actor's children in its m_childrenList, so every traversal starts at the
 * roots and recurses down. SortActors reorders ActorDrawList in place, and both render passes walk
 * that list in its current order.
 */
using System;
using System.Collections.Generic;
using Noodles.Game;

namespace Noodles.N3D
{
    /// <summary>
    /// Static scene registry. ActorList holds every constructed actor. ActorDrawList holds only
    /// root actors, which are updated, sorted and drawn directly. Children are reached only through
    /// their parent's m_childrenList.
    /// </summary>
    public class N3DActor
    {
        #region Member Variables
        /// <summary>
        /// Filled by the N3DActorObject constructor, so it also holds actors that were never
        /// initialised; nothing in this class iterates it.
        /// </summary>
        internal static List<N3DActorObject> ActorList = new List<N3DActorObject>();
        internal static List<N3DActorObject> ActorDrawList = new List<N3DActorObject>();
        #endregion

        /// <summary>
        /// Only roots are visited; children get no PreUpdate or Update call from here.
        /// </summary>
        public static void UpdateActors(GameTime gameTime)
        {
            // this is a separate loop to allow actors to see predecessors 'old-state' when returning matricies
            for (int i = 0; i < ActorDrawList.Count; i++)
            {
                N3DActorObject actor = ActorDrawList[i];
                actor.PreUpdate(gameTime);
            }
            for (int i = 0; i < ActorDrawList.Count; i++)
            {
                N3DActorObject actor = ActorDrawList[i];
                actor.Update(gameTime);
            }
        }

        /// <summary>
        /// Depth-first: each child is drawn before its own children, and siblings in list order.
        /// Hidden is not checked here, so descendants of a hidden child are still visited, while
        /// the base Render skips the hidden child itself.
        /// </summary>
        public static void RenderChildren(N3DActorObject parent, GameTime gameTime)
        {
            for (int i = 0; i < parent.m_childrenList.Count; i++)
            {
                N3DActorObject actor = parent.m_childrenList[i];
                actor.Render(gameTime);
                if (actor.m_childrenList.Count != 0)
                {
                    RenderChildren(actor, gameTime);
                }
            }
        }

        /// <summary>
        /// Same traversal as RenderChildren, calling RenderTranslucent.
        /// </summary>
        public static void RenderTranslucentChildren(N3DActorObject parent, GameTime gameTime)
        {
            for (int i = 0; i < parent.m_childrenList.Count; i++)
            {
                N3DActorObject actor = parent.m_childrenList[i];
                actor.RenderTranslucent(gameTime);
                if (actor.m_childrenList.Count != 0)
                {
                    RenderTranslucentChildren(actor, gameTime);
                }
            }
        }

        public static void SortActors(Vector3 cameraPosition)
        {
            for (int i = 0; i < ActorDrawList.Count; i++)
            {
                N3DActorObject actor = ActorDrawList[i];
                // Only translucent roots get a fresh Distance. Opaque ones keep their old value,
                // which CompareActors never reads for them.
                if (actor.m_alpha != 1)
                {
                    Vector3 actorPosition = new Vector3();
                    actorPosition.X = actor.TransformMatrix.M41;
                    actorPosition.Y = actor.TransformMatrix.M42;
                    actorPosition.Z = actor.TransformMatrix.M43;
                    actor.Distance = Vector3.Distance(actorPosition, cameraPosition);
                    // Measures to the near side of the bounding sphere: an actor at (0,0,10) with
                    // radius 2 and the camera at the origin gets 8.
                    actor.Distance -= actor.Model.boundingSphere.Radius;
                }
            }
            // List.Sort is unstable, so opaque roots, which compare equal, may change their
            // relative order.
            ActorDrawList.Sort(CompareActors);
        }

        /// <summary>
        /// Translucent actors sort ahead of opaque ones, and among translucent ones the larger
        /// Distance comes first: distances 8 and 3 put the 8 actor first.
        /// </summary>
        private static int CompareActors(N3DActorObject a, N3DActorObject b)
        {
            if (a.m_alpha != 1 && b.m_alpha == 1)
            {
                return -1;
            }
            else if (a.m_alpha == 1 && b.m_alpha != 1)
            {
                return 1;
            }
            else if (a.m_alpha == 1 && b.m_alpha == 1)
            {
                return 0;
            }
            return b.Distance.CompareTo(a.Distance);
        }

        /// <summary>
        /// Draws one actor and its subtree, skipping all of it when the actor is hidden; the actor
        /// need not be in ActorDrawList.
        /// </summary>
        public static void RenderActor(N3DActorObject actor, GameTime gameTime)
        {
            if (!actor.Hidden)
            {
                actor.Render(gameTime);
                if (actor.m_childrenList.Count != 0)
                {
                    RenderChildren(actor, gameTime);
                }
            }
        }

        public static void RenderActors(GameTime gameTime)
        {
            for (int i = 0; i < ActorDrawList.Count; i++)
            {
                N3DActorObject actor = ActorDrawList[i];
                if (!actor.Hidden)
                {
                    actor.Render(gameTime);
                    if (actor.m_childrenList.Count != 0)
                    {
                        RenderChildren(actor, gameTime);
                    }
                }
            }
        }

        public static void RenderTranslucentActors(GameTime gameTime)
        {
            for (int i = 0; i < ActorDrawList.Count; i++)
            {

                N3DActorObject actor = ActorDrawList[i];
                if (!actor.Hidden)
                {
                    actor.RenderTranslucent(gameTime);
                    if (actor.m_childrenList.Count != 0)
                    {
                        RenderTranslucentChildren(actor, gameTime);
                    }
                }
            }
        }

        /// <summary>
        /// Searches roots only and returns the first match or null. CompareTo is culture-sensitive,
        /// and a null name throws.
        /// </summary>
        public static N3DActorObject LocateActor(string name)
        {
            for (int i = 0; i < ActorDrawList.Count; i++)
            {
                N3DActorObject actor = ActorDrawList[i];
                if (name.CompareTo(actor.ActorName) == 0)
                {
                    return actor;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans roots only, and removes just the first actor with this name from ActorList and
        /// from the list that holds it.
        /// </summary>
        public static void RemoveActor(string name)
        {
            for (int i = 0; i < ActorDrawList.Count; i++)
            {
                N3DActorObject actor = ActorDrawList[i];
                if (name.CompareTo(actor.ActorName) == 0)
                {
                    ActorList.Remove(actor);
                    if (actor.m_parent == null)
                    {
                        ActorDrawList.Remove(actor);
                        return;
                    }
                    else
                    {
                        actor.m_parent.m_childrenList.Remove(actor);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the actor from ActorList and from its parent's children or the draw list. Its
        /// own children stay attached to it.
        /// </summary>
        public static void RemoveActor(N3DActorObject actor)
        {
            ActorList.Remove(actor);
            ActorList.Remove(actor);
            if (actor.m_parent == null)
            {
                ActorDrawList.Remove(actor);
            }
            else
            {
                actor.m_parent.m_childrenList.Remove(actor);
            }
        }
    }
}
