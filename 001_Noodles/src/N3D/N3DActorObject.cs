/*
 * A scene-graph node that draws an N3DModel with its own rotation, scale and translation,
 * optionally attached to a named node of its parent's model. Construction registers it in
 * N3DActor.ActorList. Initialize then links it into the parent's m_childrenList or, for roots,
 * into N3DActor.ActorDrawList, which N3DActor traverses. Every setter that moves an actor calls
 * SetUpdateTransforms to mark it and all descendants dirty, and GetTransform rebuilds
 * TransformMatrix lazily from those fields, the parent's node and the parent's own transform.
 * Model supplies geometry and Animation the pose; they start as the same object.
 */
using System;
using System.Collections.Generic;
using Noodles.Game;

namespace Noodles.N3D
{
    public class N3DActorObject
    {
        /// <summary>
        /// Null for roots; N3DActor's removal code and GetTransform both branch on this.
        /// </summary>
        internal N3DActorObject m_parent;
        internal List<N3DActorObject> m_childrenList = new List<N3DActorObject>();
        /// <summary>
        /// Node of the parent's Model that this actor follows; GetTransform treats -1 as no node
        /// and uses only the parent's transform.
        /// </summary>
        internal int m_parentNodeIndex;
        /// <summary>
        /// A value of 1 means opaque. Render draws only at 1 or more, RenderTranslucent passes
        /// smaller values as the blend alpha, and N3DActor sorts any value other than 1 as
        /// translucent.
        /// </summary>
        internal float m_alpha;

        #region Member Variables
        public String ActorName;
        public bool UpdateTransform;

        public Matrix BaseMatrix;
        public Matrix TransformMatrix;
        public Vector3 TransformRotation;
        public Vector3 TransformScale;
        public Vector3 TransformTranslation;

        public N3DModel Model;
        public N3DModel Animation;

        public bool Hidden;
        public Color DiffuseColor;
        /// <summary>
        /// Written by N3DActor.SortActors as camera distance minus bounding radius, and read only
        /// when sorting.
        /// </summary>
        public float Distance;       
        #endregion

        #region Constructors/Destructors
        public N3DActorObject()
        {
            m_alpha = 1.0f;
            Hidden = false;
            UpdateTransform = true;

            BaseMatrix = Matrix.CreateIdentity();
            TransformMatrix = Matrix.CreateIdentity();
            TransformRotation = new Vector3(0, 0, 0);
            TransformScale = new Vector3(1, 1, 1);
            TransformTranslation = new Vector3();

            DiffuseColor = Color.White;
            // diagnostic
            N3DActor.ActorList.Add(this);
        }
        ~N3DActorObject()
        {
            N3DActor.ActorList.Remove(this);
            if (m_parent == null)
            {
                N3DActor.ActorDrawList.Remove(this);
            }
            else
            {
                m_parent.m_childrenList.Remove(this);
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// Links the actor into the hierarchy before loading, so it stays registered even when
        /// ReadPODFile returns false. A non-null parent must already have a Model, because the node
        /// name is resolved against it.
        /// </summary>
        public bool Initialize(String actorName, String modelName, N3DActorObject parent, String nodeName)
        {
            ActorName = actorName;
            Model = new N3DModel();
            Animation = Model;


            m_parent = parent;
            if (parent != null)
            {
                m_parent.m_childrenList.Add(this);
                m_parentNodeIndex = m_parent.Model.GetNodeIndex(nodeName);
            }
            else
            {
                N3DActor.ActorDrawList.Add(this);
            }

            return Model.ReadPODFile(modelName);
        }

        /// <summary>
        /// Links the actor without loading a model. Model keeps its value, null for a new actor, so
        /// Render draws nothing until SetModel is called.
        /// </summary>
        public bool Initialize(String actorName, N3DActorObject parent, String nodeName)
        {
            ActorName = actorName;
            m_parent = parent;
            if (parent != null)
            {
                m_parent.m_childrenList.Add(this);
                m_parentNodeIndex = m_parent.Model.GetNodeIndex(nodeName);
            }
            else
            {
                N3DActor.ActorDrawList.Add(this);
            }

            return true;
        }
        #endregion

        #region Actor methods
        /// <summary>
        /// Recursive, so the whole subtree recomputes its transform on the next GetTransform.
        /// </summary>
        internal void SetUpdateTransforms()
        {
            UpdateTransform = true;

            for (int i = 0; i < m_childrenList.Count; i++)
            {
                N3DActorObject child = m_childrenList[i];
                child.SetUpdateTransforms();
            }
        }

        public void SetAnimation(N3DModel newAnim)
        {
            Animation = newAnim;
            // Null restores the default of taking the pose from Model itself.
            if (newAnim == null)
            {
                Animation = Model;
            }
        }

        public N3DModel GetAnimation()
        {
            return Animation;
        }

        /// <summary>
        /// Animation is replaced before reading, so a false return still leaves the new object in
        /// place.
        /// </summary>
        public bool LoadAnimation(String animName)
        {
            Animation = new N3DModel();
            return Animation.ReadPODFile(animName);
        }

        /// <summary>
        /// Animation is left alone unless it is null, so if it was the old Model it keeps posing
        /// from that object.
        /// </summary>
        public void SetModel(N3DModel newModel)
        {
            Model = newModel;
            if (Animation == null)
            {
                Animation = Model;
            }
        }

        public N3DModel GetModel()
        {
            return Model;
        }

        public float GetAlpha()
        {
            return m_alpha;
        }

        public void SetAlpha(float alpha)
        {
            m_alpha = alpha;
        }

        public virtual void PreUpdate(GameTime gameTime)
        {

        }

        public virtual void Update(GameTime gameTime)
        {

        }

        /// <summary>
        /// Opaque pass: skipped while hidden, without a model, or with alpha below 1.
        /// </summary>
        public virtual void Render(GameTime gameTime)
        {
            if (!Hidden && Model != null && m_alpha >= 1)
            {
                Renderer.DrawModel(Model, Animation, GetTransform(), DiffuseColor);
            }
        }

        /// <summary>
        /// Translucent pass: fully opaque actors go through DrawTranslucentModel, and the rest
        /// through DrawModelTranslucent with their alpha.
        /// </summary>
        public virtual void RenderTranslucent(GameTime gameTime) 
        {
            if (!Hidden && Model != null)
            {
                if (m_alpha >= 1)
                {
                    Renderer.DrawTranslucentModel(Model, Animation, GetTransform(), DiffuseColor);
                }
                else
                {
                    Renderer.DrawModelTranslucent(Model, Animation, GetTransform(), m_alpha, DiffuseColor);
                }
            }
        }

        public void Hide()
        {
            Hidden = true;
        }

        public void Show()
        {
            Hidden = false;
        }

        public bool IsShowing()
        {
            return !Hidden;
        }

        /// <summary>
        /// When Animation is Model, the same frame is set twice. Children follow this actor's
        /// nodes, so they are marked dirty.
        /// </summary>
        public void SetFrame(float frame)
        {
            if (Animation != null)
            {
                Animation.SetFrame(frame);
            }
            if (Model != null)
            {
                Model.SetFrame(frame);
            }
            // Only children are dirtied: this actor's own transform does not depend on its frame,
            // but theirs read its node matrices.
            for (int i = 0; i < m_childrenList.Count; i++)
            {
                m_childrenList[i].SetUpdateTransforms();
            }
        }

        /// <summary>
        /// Animation is preferred because it supplies the pose; Model is only a fallback.
        /// </summary>
        public float GetFrame()
        {
            if (Animation != null)
            {
                return Animation.GetFrame();
            }
            if (Model != null)
            {
                return Model.GetFrame();
            }
            return 0;
        }

        public float GetNumFrames()
        {
            if (Animation != null)
            {
                return Animation.GetNumFrames();
            }
            if (Model != null)
            {
                return Model.GetNumFrames();
            }
            return 0;
        }

        /// <summary>
        /// Each transform setter marks this actor and its subtree dirty so that GetTransform
        /// rebuilds them.
        /// </summary>
        public void SetTranslation(Vector3 v)
        {
            TransformTranslation.X = v.X;
            TransformTranslation.Y = v.Y;
            TransformTranslation.Z = v.Z;

            SetUpdateTransforms();
        }

        public void SetTranslation(float x, float y, float z)
        {
            TransformTranslation.X = x;
            TransformTranslation.Y = y;
            TransformTranslation.Z = z;

            SetUpdateTransforms();
        }

        public void SetRotation(Vector3 v)
        {
            TransformRotation.X = v.X;
            TransformRotation.Y = v.Y;
            TransformRotation.Z = v.Z;

            SetUpdateTransforms();
        }

        public void SetRotation(float x, float y, float z)
        {
            TransformRotation.X = x;
            TransformRotation.Y = y;
            TransformRotation.Z = z;

            SetUpdateTransforms();
        }

        public void SetScale(Vector3 v)
        {
            TransformScale.X = v.X;
            TransformScale.Y = v.Y;
            TransformScale.Z = v.Z;

            SetUpdateTransforms();
        }

        public void SetScale(float x, float y, float z)
        {
            TransformScale.X = x;
            TransformScale.Y = y;
            TransformScale.Z = z;

            SetUpdateTransforms();
        }

        public Vector3 GetTranslation()
        {
            return new Vector3(TransformTranslation);
        }

        public float GetTranslationX()
        {
            return TransformTranslation.X;
        }

        public float GetTranslationY()
        {
            return TransformTranslation.Y;
        }

        public float GetTranslationZ()
        {
            return TransformTranslation.Z;
        }

        public Vector3 GetRotation()
        {
            return new Vector3(TransformRotation);
        }

        public float GetRotationX()
        {
            return TransformRotation.X;
        }

        public float GetRotationY()
        {
            return TransformRotation.Y;
        }

        public float GetRotationZ()
        {
            return TransformRotation.Z;
        }

        public Vector3 GetScale()
        {
            return new Vector3(TransformScale);
        }

        public float GetScaleX()
        {
            return TransformScale.X;
        }

        public float GetScaleY()
        {
            return TransformScale.Y;
        }

        public float GetScaleZ()
        {
            return TransformScale.Z;
        }

        /// <summary>
        /// BaseMatrix is applied last in GetTransform, after the parent transform.
        /// </summary>
        public void SetMatrix(Matrix mat)
        {
            SetUpdateTransforms();
            BaseMatrix = mat;
        }

        public int GetNodeIndex(string name)
        {
            if (Model != null)
            {
                return Model.GetNodeIndex(name);
            }
            return -1;
        }

        /// <summary>
        /// Writes to Model while GetNodeMatrix reads from Animation, so the two agree only when
        /// Animation is Model. Nothing is marked dirty here.
        /// </summary>
        public void SetNodeMatrix(Matrix mat, int index)
        {
            Model.SetWorldMatrix(mat, index);
        }

        public Matrix GetNodeMatrix(int index)
        {
            return Animation.GetNodeMatrix(index);
        }

        /// <summary>
        /// Rebuilds TransformMatrix only while UpdateTransform is set, then clears the flag. For a
        /// child the product is local TRS, then the parent node matrix when m_parentNodeIndex is
        /// not -1, then the parent's GetTransform, then BaseMatrix. A root uses local TRS then
        /// BaseMatrix. Because SetTranslation on a parent also dirties its child, the next call on
        /// the child rebuilds both.
        /// </summary>
        public Matrix GetTransform()
        {
            if (UpdateTransform)
            {
                if (m_parent != null)
                {
                    TransformMatrix = Matrix.CreateMatrix(TransformRotation, TransformScale, TransformTranslation);
                    Matrix parentMat;
                    if (m_parentNodeIndex != -1)
                    {
                        parentMat = m_parent.GetNodeMatrix(m_parentNodeIndex);
                        TransformMatrix = Matrix.Multiply(TransformMatrix, parentMat);
                    }

                    // Recursing upward evaluates a deep chain top-down on demand, with each level
                    // caching its own result.
                    parentMat = m_parent.GetTransform();
                    TransformMatrix = Matrix.Multiply(TransformMatrix, parentMat);
                    TransformMatrix = Matrix.Multiply(TransformMatrix, BaseMatrix);
                    UpdateTransform = false;
                }
                else
                {
                    TransformMatrix = Matrix.CreateMatrix(TransformRotation, TransformScale, TransformTranslation);
                    TransformMatrix = Matrix.Multiply(TransformMatrix, BaseMatrix);
                    UpdateTransform = false;
                }
            }

            return TransformMatrix;
        }
        #endregion
    }
}
