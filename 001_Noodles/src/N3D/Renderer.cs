/*
 * Renders models made of nodes, meshes and materials through the XNA graphics API, with every
 * camera, light, fog and device setting held in static fields shared by all callers. Initialize
 * runs once to build the depth states and line resources. SetView and SetProjection set the
 * camera, and Begin then applies culling, optionally redirects output to a texture, and derives
 * the view-projection matrix and frustum planes. DrawModel draws the non-blended mesh nodes and
 * DrawTranslucentModel the blended ones; both go through DrawMesh, which box-culls each node and
 * loads the material's effect from the current lights, ambient colour and fog before drawing. End
 * restores the back buffer, and the remaining helpers map points and rays between world and screen
 * space.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Noodles.Rendering;
using Noodles.Game;

using Texture2D = Noodles.Rendering.Texture2D;

namespace Noodles.N3D
{
	public class Renderer
	{
		#region Data Members

		/// <summary>
		/// Six rows of plane coefficients (a, b, c, d), in the order right, left, bottom, top,
		/// back, front. CalculateFrustumPlanes fills them during Begin, and both frustum tests read
		/// them.
		/// </summary>
		private static float[, ] FrustumPlanes = new float[6, 4];

		/// <summary>
		/// Public and also set through SetView and SetProjection. The culling planes and
		/// Convert3DPointTo2D only see a change after the next Begin.
		/// </summary>
		public static Matrix ViewMatrix;
		public static Matrix ProjectionMatrix;
		
		/// <summary>
		/// View times projection, cached by Begin. CalculateFrustumPlanes and Convert3DPointTo2D
		/// read it.
		/// </summary>
		private static Matrix ViewProjectionMatrix;
		/// <summary>
		/// World matrix of the node drawn most recently. DrawMesh and DrawDualTextured overwrite
		/// it, and IsSphereInFrustum reads whatever value it holds.
		/// </summary>
		private static Matrix WorldMatrix;
		private static Matrix WorldViewMatrix;
		private static Matrix MVPMatrix;

		/// <summary>
		/// Bit flags. DrawModel tests each bit with &amp;, so several draw modes can be active at
		/// once.
		/// </summary>
		private static N3DDrawMode DrawingMode;

		/// <summary>
		/// Fixed at three entries, which matches the three directional-light slots of the XNA
		/// effects. NumLights says how many entries are current.
		/// </summary>
		private static N3DLight[] Lights = new N3DLight[3];
		private static int NumLights;

		private static Color AmbientColor;

		private static N3DCullingMode CullingMode;

		/// <summary>
		/// Both test depth. Opaque draws also write depth; translucent draws leave it untouched, so
		/// blended nodes never hide each other through the depth buffer.
		/// </summary>
		private static DepthStencilState OpaqueDraw;
		private static DepthStencilState TranslucentDraw;

		/// <summary>
		/// Stored only by the fog setters. They reach the GPU when DrawMesh copies them into an
		/// effect.
		/// </summary>
		private static bool FogEnabled;
		private static float FogStartZ;
		private static float FogEndZ;
		private static Color FogColorZ;

		/// <summary>
		/// Scratch corners for IsBoxInFrustum, reused on every call instead of being allocated.
		/// </summary>
		private static Vector4[] points = {new Vector4(), new Vector4(), new Vector4(), new Vector4(),
										   new Vector4(), new Vector4(), new Vector4(), new Vector4()};

		/// <summary>
		/// One two-vertex segment reused by every DrawLine call. Initialize creates these fields.
		/// </summary>
		private static short[] LineListIndices;
		private static VertexPositionColor[] LinePointList;
		private static VertexDeclaration LineVertexDeclaration;
		private static VertexBuffer LineVertexBuffer;
		private static BasicEffect LineBasicEffect;

		/// <summary>
		/// Non-null only between a Begin that received a render buffer and the following End.
		/// </summary>
		private static Texture2D RenderTexture;
		private static RenderTarget2D RenderTarget;
		#endregion
		#region Methods

		/// <summary>
		/// Must run before any draw call, since the depth states, line effect and line buffer it
		/// creates are used without null checks. It always returns true.
		/// </summary>
		public static bool Initialize()
		{
			GraphicsDevice device = XnaGame.Instance.GraphicsDevice;
			
			NumLights = 0;
			FogEnabled = false;
			RenderTexture = null;

			DrawingMode = N3DDrawMode.Mesh;

			// Colour channels are floats in 0 to 1, so the default ambient level is mid grey.
			AmbientColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);

			// Only recorded here. The device rasterizer state changes on the next Begin or
			// SetCullingMode.
			CullingMode = N3DCullingMode.Front;

			OpaqueDraw = new DepthStencilState();
			OpaqueDraw.DepthBufferEnable = true;
			OpaqueDraw.DepthBufferWriteEnable = true;

			TranslucentDraw = new DepthStencilState();
			TranslucentDraw.DepthBufferEnable = true;
			TranslucentDraw.DepthBufferWriteEnable = false;

			LinePointList = new VertexPositionColor[2];
			LinePointList[0] = new VertexPositionColor();
			LinePointList[1] = new VertexPositionColor();
			LineListIndices = new short[2];

			// Position is three floats, 12 bytes, so the colour element starts at byte offset 12.
			LineVertexDeclaration = new VertexDeclaration(
				new VertexElement(0, VertexElementFormat.Vector3,
					VertexElementUsage.Position, 0),
				new VertexElement(12, VertexElementFormat.Color,
					VertexElementUsage.Color, 0)
			);

			LineVertexBuffer = new VertexBuffer(device,
				LineVertexDeclaration, 2, BufferUsage.None);

			// Initialize the element array to connect the points into a line.
			for (int index = 0; index < 1; index++)
			{
				// With a single segment the loop runs once and yields the indices 0 and 1.
				LineListIndices[index * 2] = (short)(index);
				LineListIndices[(index * 2) + 1] = (short)(index + 1);
			}

			LineBasicEffect = new BasicEffect(device);

			return true;
		}

		public static void SetDrawingMode(N3DDrawMode mode)
		{
			DrawingMode = mode;
		}

		public static N3DDrawMode GetDrawingMode()
		{
			return DrawingMode;
		}

		/// <summary>
		/// Returns false only when every transformed corner lies on the outer side of one plane. A
		/// box that passes each plane separately is kept even if it misses the frustum near an
		/// edge, so the test can keep a box that is not visible but never discards one that is.
		/// </summary>
		public static bool IsBoxInFrustum(Matrix wMatrix, BoundingBox aabb)
		{
			// Corners 0 to 3 trace the Min.Z face and 4 to 7 the Max.Z face, which covers all
			// eight combinations of Min and Max.
			points[0].X = aabb.Min.X; points[0].Y = aabb.Min.Y; points[0].Z = aabb.Min.Z; points[0].W = 1.0f;
			points[1].X = aabb.Max.X; points[1].Y = aabb.Min.Y; points[1].Z = aabb.Min.Z; points[1].W = 1.0f;
			points[2].X = aabb.Max.X; points[2].Y = aabb.Max.Y; points[2].Z = aabb.Min.Z; points[2].W = 1.0f;
			points[3].X = aabb.Min.X; points[3].Y = aabb.Max.Y; points[3].Z = aabb.Min.Z; points[3].W = 1.0f;
			points[4].X = aabb.Min.X; points[4].Y = aabb.Min.Y; points[4].Z = aabb.Max.Z; points[4].W = 1.0f;
			points[5].X = aabb.Max.X; points[5].Y = aabb.Min.Y; points[5].Z = aabb.Max.Z; points[5].W = 1.0f;
			points[6].X = aabb.Max.X; points[6].Y = aabb.Max.Y; points[6].Z = aabb.Max.Z; points[6].W = 1.0f;
			points[7].X = aabb.Min.X; points[7].Y = aabb.Max.Y; points[7].Z = aabb.Max.Z; points[7].W = 1.0f;

			for (int i = 0; i < 8; i++)
			{
				points[i].Transform(wMatrix);
			}

			for (int i = 0; i < 6; i++)
			{
				bool inside = false;
				/* Try the current corner */
				for (int j = 0; j < 8; j++)
				{
					float distance = FrustumPlanes[i, 0] * points[j].X +
									 FrustumPlanes[i, 1] * points[j].Y +
									 FrustumPlanes[i, 2] * points[j].Z +
									 FrustumPlanes[i, 3];
					// Distance must be strictly positive, so a corner exactly on the plane does
					// not count as inside.
					if (distance > 0)
					{
						inside = true; break;
					}
				}
				if (inside == false)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The centre is moved by the shared WorldMatrix, meaning the world matrix of the last
		/// drawn node rather than a matrix passed in. Returns 0 once the sphere lies wholly outside
		/// any plane.
		/// </summary>
		public static float IsSphereInFrustum(Vector3 v3Centre, float fRadius)
		{
			/* Transform the vertices */
			Vector4 v3;
			float fDistance = 0;

			v3 = new Vector4(v3Centre.X, v3Centre.Y, v3Centre.Z, 1.0f);
			v3 = Vector4.Transform(v3, WorldMatrix);
			for (int i = 0; i < 6; i++)
			{
				fDistance = FrustumPlanes[i, 0] * v3.X +
							FrustumPlanes[i, 1] * v3.Y +
							FrustumPlanes[i, 2] * v3.Z +
							FrustumPlanes[i, 3];
				// Rejects only when the whole sphere is past the plane. A centre 3 units outside
				// with radius 2 gives -3 < -2, which is rejected; with radius 4 it gives -3 < -4,
				// which is kept.
				if (fDistance < -fRadius)
				{
					return 0.0f;
				}
			}
			// After the loop fDistance holds the front plane, index 5, so the result is the
			// front-plane distance plus the radius. A distance of 10 and a radius of 2 return 12.
			return fDistance + fRadius;
		}

		public static void DrawWireFrameMesh(N3DModel pModel, N3DModel pAnimModel, int iNode, Matrix objectTransform)
		{

		}

		/// <summary>
		/// Draws with a white diffuse colour, which leaves the material's own colours unchanged.
		/// </summary>
		public static void DrawMesh(N3DModel pModel, N3DModel pAnimModel, int iNode, Matrix objectTransform)
		{
			DrawMesh(pModel, pAnimModel, iNode, objectTransform, Color.White);
		}

		/// <summary>
		/// Draws one node: it builds the world matrix, skips nodes without a material or outside
		/// the frustum, loads the material's effect for its type, then draws every pass of that
		/// effect's current technique with the mesh's buffers.
		/// </summary>
		public static void DrawMesh(N3DModel pModel, N3DModel pAnimModel, int iNode, Matrix objectTransform, Color diffuseColor)
		{
			int i;
			GraphicsDevice device = XnaGame.Instance.GraphicsDevice;

			// The node's nIdx selects the mesh, so several nodes may share one mesh.
			N3DNode pNode = pModel.pNode[iNode];
			N3DMesh pMesh = pModel.pMesh[pNode.nIdx];

			if (pAnimModel == null)
			{
				pAnimModel = pModel;
			}
			// Node matrix first, then the object transform, so the node is placed inside the model
			// before the whole model is moved.
			WorldMatrix = pModel.GetWorldMatrix(iNode);
			WorldMatrix = Matrix.Multiply(WorldMatrix, objectTransform);

			// A node with a negative material index draws nothing.
			if (pNode.nIdxMaterial >= 0)
			{
				// Meshes with bone batches are drawn without the box test; all others must have at
				// least part of their bounding box pass IsBoxInFrustum.
				if (pMesh.sBoneBatches.nBatchCnt > 0 || IsBoxInFrustum(WorldMatrix, pMesh.boundingBox))
				{
					N3DMaterial pMtrl = pModel.pMaterial[pNode.nIdxMaterial];

					WorldViewMatrix = Matrix.Multiply(WorldMatrix, ViewMatrix);
					MVPMatrix = Matrix.Multiply(WorldViewMatrix, ProjectionMatrix);

					switch (pMtrl.nEffectType)
					{
						case N3DEffectType.Basic:
							BasicEffect basic = (BasicEffect)pMtrl.pEffect;

							// The texture is set only when the material names one that exists.
							// Otherwise the shared effect keeps whatever texture and
							// TextureEnabled state it already held.
							if (pMtrl.nIdxTexDiffuse >= 0)
							{
								Texture2D texDiffuse = pModel.pTextureArray[pMtrl.nIdxTexDiffuse];
								if (texDiffuse != null)
								{
									basic.Texture = texDiffuse.GetTexId();
									basic.TextureEnabled = true;
								}
							}
							// Ambient is copied on every draw, so a change made through
							// SetAmbientColor reaches every material the next time it is drawn.
							basic.AmbientLightColor = new Microsoft.Xna.Framework.Vector3(AmbientColor.R, AmbientColor.G, AmbientColor.B);

							//Set Base Lighting
							basic.LightingEnabled = false;
							// All three slots are switched off first, so a light disabled or
							// removed since this shared effect's last draw does not stay lit.
							basic.DirectionalLight0.Enabled = false;
							basic.DirectionalLight1.Enabled = false;
							basic.DirectionalLight2.Enabled = false;
							// Only enabled directional lights are mapped. The effect slot is the
							// light's position in Lights, so a non-directional light at index 0
							// leaves DirectionalLight0 off. Slots 0 to 2 match the three entries of
							// Lights.
							for (i = 0; i < NumLights; i++)
							{
								N3DLightType type = Lights[i].m_type;
								if (type == N3DLightType.Directional && Lights[i].m_enabled)
								{
									basic.LightingEnabled = true;
									if (i == 0)
									{
										basic.DirectionalLight0.Enabled = true;
										basic.DirectionalLight0.Direction = new Microsoft.Xna.Framework.Vector3(Lights[i].m_direction.X, Lights[i].m_direction.Y, Lights[i].m_direction.Z);
										basic.DirectionalLight0.DiffuseColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_diffuseColor.R, Lights[i].m_diffuseColor.G, Lights[i].m_diffuseColor.B);
										basic.DirectionalLight0.SpecularColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_specularColor.R, Lights[i].m_specularColor.G, Lights[i].m_specularColor.B);
									}
									else if (i == 1)
									{
										basic.DirectionalLight1.Enabled = true;
										basic.DirectionalLight1.Direction = new Microsoft.Xna.Framework.Vector3(Lights[i].m_direction.X, Lights[i].m_direction.Y, Lights[i].m_direction.Z);
										basic.DirectionalLight1.DiffuseColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_diffuseColor.R, Lights[i].m_diffuseColor.G, Lights[i].m_diffuseColor.B);
										basic.DirectionalLight1.SpecularColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_specularColor.R, Lights[i].m_specularColor.G, Lights[i].m_specularColor.B);
									}
									else if (i == 2)
									{
										basic.DirectionalLight2.Enabled = true;
										basic.DirectionalLight2.Direction = new Microsoft.Xna.Framework.Vector3(Lights[i].m_direction.X, Lights[i].m_direction.Y, Lights[i].m_direction.Z);
										basic.DirectionalLight2.DiffuseColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_diffuseColor.R, Lights[i].m_diffuseColor.G, Lights[i].m_diffuseColor.B);
										basic.DirectionalLight2.SpecularColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_specularColor.R, Lights[i].m_specularColor.G, Lights[i].m_specularColor.B);
									}
								}
							}
							// The fog range and colour are copied only while fog is on. Otherwise
							// the effect keeps its previous values, which have no effect while fog
							// is off.
							basic.FogEnabled = FogEnabled;
							if (FogEnabled)
							{
								basic.FogStart = FogStartZ;
								basic.FogEnd = FogEndZ;
								basic.FogColor = new Microsoft.Xna.Framework.Vector3(FogColorZ.R, FogColorZ.G, FogColorZ.B);
							}

							basic.VertexColorEnabled = false;
							// Vertex colours are used only when the mesh has at least one stored
							// colour.
							if (pMesh.sVtxColors.n != 0)
							{
								basic.VertexColorEnabled = true;
							}
							// The material's blend state governs the draw loop below, because it
							// is set after all effect parameters.
							device.BlendState = pMtrl.pBlendState;

							// The effect uses the separate world, view and projection matrices
							// rather than the combined matrices computed above.
							basic.World = WorldMatrix.GetXnaMatrix();
							basic.View = ViewMatrix.GetXnaMatrix();
							basic.Projection = ProjectionMatrix.GetXnaMatrix();

							// The caller's tint replaces the effect's diffuse colour on every
							// draw, so it does not carry over to the next node.
							basic.DiffuseColor = new Microsoft.Xna.Framework.Vector3()
							{
								X = diffuseColor.R,
								Y = diffuseColor.G,
								Z = diffuseColor.B
							};

							break;
						// This path draws the mesh twice. DrawDualTextured first draws it with the
						// model's dual-texture effect under additive blending, then the material's
						// BasicEffect is set up as in the basic path and drawn by the shared pass
						// loop under the material's blend state.
						case N3DEffectType.DualTexture:
							device.BlendState = BlendState.Additive;
							DrawDualTextured(pModel, pAnimModel, iNode, objectTransform, diffuseColor);

							// From here on the setup matches the basic path, including the reset
							// of all three light slots.
							BasicEffect basic2 = (BasicEffect)pMtrl.pEffect;

							if (pMtrl.nIdxTexDiffuse >= 0)
							{
								Texture2D texDiffuse = pModel.pTextureArray[pMtrl.nIdxTexDiffuse];
								if (texDiffuse != null)
								{
									basic2.Texture = texDiffuse.GetTexId();
									basic2.TextureEnabled = true;
								}
							}
							basic2.AmbientLightColor = new Microsoft.Xna.Framework.Vector3(AmbientColor.R, AmbientColor.G, AmbientColor.B);

							//Set Base Lighting
							basic2.LightingEnabled = false;
							basic2.DirectionalLight0.Enabled = false;
							basic2.DirectionalLight1.Enabled = false;
							basic2.DirectionalLight2.Enabled = false;
							for (i = 0; i < NumLights; i++)
							{
								N3DLightType type = Lights[i].m_type;
								if (type == N3DLightType.Directional && Lights[i].m_enabled)
								{
									basic2.LightingEnabled = true;
									if (i == 0)
									{
										basic2.DirectionalLight0.Enabled = true;
										basic2.DirectionalLight0.Direction = new Microsoft.Xna.Framework.Vector3(Lights[i].m_direction.X, Lights[i].m_direction.Y, Lights[i].m_direction.Z);
										basic2.DirectionalLight0.DiffuseColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_diffuseColor.R, Lights[i].m_diffuseColor.G, Lights[i].m_diffuseColor.B);
										basic2.DirectionalLight0.SpecularColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_specularColor.R, Lights[i].m_specularColor.G, Lights[i].m_specularColor.B);
									}
									else if (i == 1)
									{
										basic2.DirectionalLight1.Enabled = true;
										basic2.DirectionalLight1.Direction = new Microsoft.Xna.Framework.Vector3(Lights[i].m_direction.X, Lights[i].m_direction.Y, Lights[i].m_direction.Z);
										basic2.DirectionalLight1.DiffuseColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_diffuseColor.R, Lights[i].m_diffuseColor.G, Lights[i].m_diffuseColor.B);
										basic2.DirectionalLight1.SpecularColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_specularColor.R, Lights[i].m_specularColor.G, Lights[i].m_specularColor.B);
									}
									else if (i == 2)
									{
										basic2.DirectionalLight2.Enabled = true;
										basic2.DirectionalLight2.Direction = new Microsoft.Xna.Framework.Vector3(Lights[i].m_direction.X, Lights[i].m_direction.Y, Lights[i].m_direction.Z);
										basic2.DirectionalLight2.DiffuseColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_diffuseColor.R, Lights[i].m_diffuseColor.G, Lights[i].m_diffuseColor.B);
										basic2.DirectionalLight2.SpecularColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_specularColor.R, Lights[i].m_specularColor.G, Lights[i].m_specularColor.B);
									}
								}
							}
							basic2.FogEnabled = FogEnabled;
							if (FogEnabled)
							{
								basic2.FogStart = FogStartZ;
								basic2.FogEnd = FogEndZ;
								basic2.FogColor = new Microsoft.Xna.Framework.Vector3(FogColorZ.R, FogColorZ.G, FogColorZ.B);
							}

							basic2.VertexColorEnabled = false;
							if (pMesh.sVtxColors.n != 0)
							{
								basic2.VertexColorEnabled = true;
							}
							device.BlendState = pMtrl.pBlendState;

							basic2.World = WorldMatrix.GetXnaMatrix();
							basic2.View = ViewMatrix.GetXnaMatrix();
							basic2.Projection = ProjectionMatrix.GetXnaMatrix();

							basic2.DiffuseColor = new Microsoft.Xna.Framework.Vector3()
							{
								X = diffuseColor.R,
								Y = diffuseColor.G,
								Z = diffuseColor.B
							};
							break;

						// The environment-map path has no vertex-colour step, and its
						// TextureEnabled flag is never touched.
						case N3DEffectType.EnvironmentMap:
							EnvironmentMapEffect reflective = (EnvironmentMapEffect)pMtrl.pEffect;

							// Sampler slot 0 is set to wrap with linear filtering before the
							// texture is bound, and it stays that way for later draws.
							device.SamplerStates[0] = SamplerState.LinearWrap;

							if (pMtrl.nIdxTexDiffuse >= 0)
							{
								Texture2D texDiffuse = pModel.pTextureArray[pMtrl.nIdxTexDiffuse];
								if (texDiffuse != null)
								{
									reflective.Texture = texDiffuse.GetTexId();
								}
							}

							reflective.AmbientLightColor = new Microsoft.Xna.Framework.Vector3(AmbientColor.R, AmbientColor.G, AmbientColor.B);

							//Set Base Lighting
							reflective.EnableDefaultLighting();
							// Unlike the basic paths, this loop does not check m_enabled, and
							// slots not claimed by a current directional light keep the rig
							// installed by EnableDefaultLighting.
							for (i = 0; i < NumLights; i++)
							{
								N3DLightType type = Lights[i].m_type;
								if (type == N3DLightType.Directional)
								{
									if (i == 0)
									{
										reflective.DirectionalLight0.Enabled = true;
										reflective.DirectionalLight0.Direction = new Microsoft.Xna.Framework.Vector3(Lights[i].m_direction.X, Lights[i].m_direction.Y, Lights[i].m_direction.Z);
										reflective.DirectionalLight0.DiffuseColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_diffuseColor.R, Lights[i].m_diffuseColor.G, Lights[i].m_diffuseColor.B);
										reflective.DirectionalLight0.SpecularColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_specularColor.R, Lights[i].m_specularColor.G, Lights[i].m_specularColor.B);
									}
									else if (i == 1)
									{
										reflective.DirectionalLight1.Enabled = true;
										reflective.DirectionalLight1.Direction = new Microsoft.Xna.Framework.Vector3(Lights[i].m_direction.X, Lights[i].m_direction.Y, Lights[i].m_direction.Z);
										reflective.DirectionalLight1.DiffuseColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_diffuseColor.R, Lights[i].m_diffuseColor.G, Lights[i].m_diffuseColor.B);
										reflective.DirectionalLight1.SpecularColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_specularColor.R, Lights[i].m_specularColor.G, Lights[i].m_specularColor.B);
									}
									else if (i == 2)
									{
										reflective.DirectionalLight2.Enabled = true;
										reflective.DirectionalLight2.Direction = new Microsoft.Xna.Framework.Vector3(Lights[i].m_direction.X, Lights[i].m_direction.Y, Lights[i].m_direction.Z);
										reflective.DirectionalLight2.DiffuseColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_diffuseColor.R, Lights[i].m_diffuseColor.G, Lights[i].m_diffuseColor.B);
										reflective.DirectionalLight2.SpecularColor = new Microsoft.Xna.Framework.Vector3(Lights[i].m_specularColor.R, Lights[i].m_specularColor.G, Lights[i].m_specularColor.B);
									}
								}
							}
							reflective.FogEnabled = FogEnabled;
							if (FogEnabled)
							{
								reflective.FogStart = FogStartZ;
								reflective.FogEnd = FogEndZ;
								reflective.FogColor = new Microsoft.Xna.Framework.Vector3(FogColorZ.R, FogColorZ.G, FogColorZ.B);
							}

							device.BlendState = pMtrl.pBlendState;

							reflective.World = WorldMatrix.GetXnaMatrix();
							reflective.View = ViewMatrix.GetXnaMatrix();
							reflective.Projection = ProjectionMatrix.GetXnaMatrix();

							reflective.DiffuseColor = new Microsoft.Xna.Framework.Vector3()
							{
								X = diffuseColor.R,
								Y = diffuseColor.G,
								Z = diffuseColor.B
							};
							break;

						// No parameters are set for these types, so their effects draw with
						// whatever world, view and light values they already hold.
						case N3DEffectType.Skinned:
							break;

						case N3DEffectType.AlphaTest:
							break;
					}
					// Each pass is applied before its draw call, and the buffers are bound again
					// for every pass.
					foreach (EffectPass pass in pMtrl.pEffect.CurrentTechnique.Passes)
					{
						pass.Apply();

						device.SetVertexBuffer(pMesh.vertexBuffer);
						device.Indices = pMesh.indexBuffer;
						// nNumFaces is the triangle count and nNumVertex bounds the vertex range
						// read from the buffer.
						device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, pMesh.nNumVertex, 0, pMesh.nNumFaces);
					}
				}
			}
		}

		/// <summary>
		/// Repeats DrawMesh's material check and culling, then draws the mesh with the model's
		/// dualTextureEffect. The caller sets the blend state beforehand.
		/// </summary>
		private static void DrawDualTextured(N3DModel pModel, N3DModel pAnimModel, int iNode, Matrix objectTransform, Color diffuseColor)
		{
			GraphicsDevice device = XnaGame.Instance.GraphicsDevice;

			N3DNode pNode = pModel.pNode[iNode];
			N3DMesh pMesh = pModel.pMesh[pNode.nIdx];

			if (pAnimModel == null)
			{
				pAnimModel = pModel;
			}
			WorldMatrix = pModel.GetWorldMatrix(iNode);
			WorldMatrix = Matrix.Multiply(WorldMatrix, objectTransform);

			if (pNode.nIdxMaterial >= 0)
			{
				if (pMesh.sBoneBatches.nBatchCnt > 0 || IsBoxInFrustum(WorldMatrix, pMesh.boundingBox))
				{
					N3DMaterial pMtrl = pModel.pMaterial[pNode.nIdxMaterial];

					WorldViewMatrix = Matrix.Multiply(WorldMatrix, ViewMatrix);
					MVPMatrix = Matrix.Multiply(WorldViewMatrix, ProjectionMatrix);

					// Only the matrices and tint are set here, so the two textures and all other
					// effect settings come from the model.
					pModel.dualTextureEffect.World = WorldMatrix.GetXnaMatrix();
					pModel.dualTextureEffect.View = ViewMatrix.GetXnaMatrix();
					pModel.dualTextureEffect.Projection = ProjectionMatrix.GetXnaMatrix();

					pModel.dualTextureEffect.DiffuseColor = new Microsoft.Xna.Framework.Vector3()
					{
						X = diffuseColor.R,
						Y = diffuseColor.G,
						Z = diffuseColor.B
					};

					foreach (EffectPass pass in pModel.dualTextureEffect.CurrentTechnique.Passes)
					{
						pass.Apply();

						device.SetVertexBuffer(pMesh.vertexBuffer);
						device.Indices = pMesh.indexBuffer;
						device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, pMesh.nNumVertex, 0, pMesh.nNumFaces);
					}
				}
			}
		}

		public static void DrawBoundingBox(Matrix mTransform, BoundingBox theBox)
		{

		}

		public static void DrawMeshBoundingBox(N3DModel pModel, N3DModel pAnimModel, int iNode, Matrix objectTransform)
		{

		}

		public static void DrawNodeBoundingBox(N3DModel pModel, N3DModel pAnimModel, int iNode, Matrix objectTransform)
		{

		}

		/// <summary>
		/// Uses a width of 1.
		/// </summary>
		public static void DrawLine(Vector3 vec1, Vector3 vec2, Color theColor)
		{
			DrawLine(vec1, vec2, theColor, 1);
		}

		/// <summary>
		/// Draws one world-space segment with unlit vertex colours and the current view and
		/// projection. The two-element LinePointList supplies the vertices directly to the draw
		/// call.
		/// </summary>
		public static void DrawLine(Vector3 vec1, Vector3 vec2, Color theColor, int lineWidth)
		{
			GraphicsDevice device = XnaGame.Instance.GraphicsDevice;

			LinePointList[0].Position.X = vec1.X;
			LinePointList[0].Position.Y = vec1.Y;
			LinePointList[0].Position.Z = vec1.Z;
			LinePointList[1].Position.X = vec2.X;
			LinePointList[1].Position.Y = vec2.Y;
			LinePointList[1].Position.Z = vec2.Z;

			// Both ends take the same colour, including alpha, so the segment has no gradient.
			Microsoft.Xna.Framework.Color xnaColor = new Microsoft.Xna.Framework.Color(theColor.R, theColor.G, theColor.B, theColor.Alpha);

			LinePointList[0].Color.R = LinePointList[1].Color.R = xnaColor.R;
			LinePointList[0].Color.G = LinePointList[1].Color.G = xnaColor.G;
			LinePointList[0].Color.B = LinePointList[1].Color.B = xnaColor.B;
			LinePointList[0].Color.A = LinePointList[1].Color.A = xnaColor.A;

			LineBasicEffect.LightingEnabled = false;
			LineBasicEffect.VertexColorEnabled = true;

			// An identity world matrix means vec1 and vec2 are already in world coordinates.
			LineBasicEffect.World = Microsoft.Xna.Framework.Matrix.Identity;
			LineBasicEffect.View = ViewMatrix.GetXnaMatrix();
			LineBasicEffect.Projection = ProjectionMatrix.GetXnaMatrix();

			LineBasicEffect.DiffuseColor = new Microsoft.Xna.Framework.Vector3()
			{
				X = theColor.R,
				Y = theColor.G,
				Z = theColor.B
			};

			LineVertexBuffer.SetData(LinePointList);
			foreach (EffectPass pass in LineBasicEffect.CurrentTechnique.Passes)
			{
				pass.Apply();
				// One line primitive from the two indices 0 and 1.
				device.DrawUserIndexedPrimitives(PrimitiveType.LineList, LinePointList, 0, 2, LineListIndices, 0, 1);
			}
		}

		public static void DrawModel(N3DModel pModel, N3DModel pAnimModel, Matrix objectTransform)
		{
			DrawModel(pModel, pAnimModel, objectTransform, Color.White);
		}

		/// <summary>
		/// Opaque pass: it sets the writing depth state and visits the first nNumMeshNode nodes,
		/// skipping those whose material enables blending. A node with no material passes this
		/// filter, but DrawMesh then draws nothing for it.
		/// </summary>
		public static void DrawModel(N3DModel pModel, N3DModel pAnimModel, Matrix objectTransform, Color diffuseColor)
		{
			GraphicsDevice device = XnaGame.Instance.GraphicsDevice;
			// Stays set after the method returns, so later draws also write depth until something
			// changes the state.
			device.DepthStencilState = OpaqueDraw;

			for (int iNode = 0; iNode < pModel.nNumMeshNode; iNode++)
			{
				N3DNode pNode = pModel.pNode[iNode];
				// The short-circuit || keeps pMaterial from being indexed with a negative material
				// index.
				if (pNode.nIdxMaterial < 0 || (pModel.pMaterial[pNode.nIdxMaterial].nFlags & N3DMaterialFlags.N3DMaterialEnableBlending) == 0)
				{
					if ((DrawingMode & N3DDrawMode.Mesh) != 0)
					{
						DrawMesh(pModel, pAnimModel, iNode, objectTransform, diffuseColor);
					}
					if ((DrawingMode & N3DDrawMode.MeshWireFrame) != 0)
					{
						DrawWireFrameMesh(pModel, pAnimModel, iNode, objectTransform);
					}
					if ((DrawingMode & N3DDrawMode.MeshBoundingbox) != 0)
					{
						DrawMeshBoundingBox(pModel, pAnimModel, iNode, objectTransform);
					}
				}
			}

			// Node bounding boxes cover all nNumNode nodes, not just mesh nodes, and do not depend
			// on the blending filter.
			if ((DrawingMode & N3DDrawMode.NodeBoundingbox) != 0)
			{
				for (int iNode = 0; iNode < pModel.nNumNode; iNode++)
				{
					DrawNodeBoundingBox(pModel, pAnimModel, iNode, objectTransform);
				}
			}
		}

		public static void DrawTranslucentModel(N3DModel pModel, N3DModel pAnimModel, Matrix objectTransform)
		{
			DrawTranslucentModel(pModel, pAnimModel, objectTransform, Color.White);
		}

		/// <summary>
		/// Blended pass: it draws only the mesh nodes whose material enables blending, which is
		/// exactly the set DrawModel skips, so calling both draws each node once. Wireframe mode is
		/// not applied here.
		/// </summary>
		public static void DrawTranslucentModel(N3DModel pModel, N3DModel pAnimModel, Matrix objectTransform, Color diffuseColor)
		{
			GraphicsDevice device = XnaGame.Instance.GraphicsDevice;
			// Depth is tested but not written, so a blended node behind an opaque one stays hidden
			// while blended nodes do not occlude each other.
			device.DepthStencilState = TranslucentDraw;

			for (int iNode = 0; iNode < pModel.nNumMeshNode; iNode++)
			{
				N3DNode pNode = pModel.pNode[iNode];
				if (pNode.nIdxMaterial >= 0 && (pModel.pMaterial[pNode.nIdxMaterial].nFlags & N3DMaterialFlags.N3DMaterialEnableBlending) != 0)
				{
					if ((DrawingMode & N3DDrawMode.Mesh) != 0)
					{
						DrawMesh(pModel, pAnimModel, iNode, objectTransform, diffuseColor);
					}
					if ((DrawingMode & N3DDrawMode.MeshBoundingbox) != 0)
					{
						DrawMeshBoundingBox(pModel, pAnimModel, iNode, objectTransform);
					}
				}
			}
			// Restores the writing depth state so that later opaque draws write depth again.
			device.DepthStencilState = OpaqueDraw;
		}

		public static void DrawModelTranslucent(N3DModel pModel, N3DModel pAnimModel, Matrix objectTransform, float alpha)
		{
			DrawModelTranslucent(pModel, pAnimModel, objectTransform, alpha, Color.White);
		}

		/// <summary>
		/// Fades a whole model. Each node with a material gets the given alpha and alpha blending
		/// for one DrawMesh call, after which the material's previous alpha and blend state are put
		/// back. The current depth state is used as it is, and the blending flag is ignored.
		/// </summary>
		public static void DrawModelTranslucent(N3DModel pModel, N3DModel pAnimModel, Matrix objectTransform, float alpha, Color diffuseColor)
		{
			for (int iNode = 0; iNode < pModel.nNumMeshNode; iNode++)
			{
				N3DNode pNode = pModel.pNode[iNode];
				if (pNode.nIdxMaterial >= 0)
				{
					// The material's effect must be a BasicEffect, because this cast throws for
					// any other effect type.
					BasicEffect effect = (BasicEffect)pModel.pMaterial[pNode.nIdxMaterial].pEffect;
					float oldAlpha = effect.Alpha;
					effect.Alpha = alpha;
					// DrawMesh reads pBlendState from the material, so the material field itself
					// is swapped for the duration of the call.
					BlendState oldStates = pModel.pMaterial[pNode.nIdxMaterial].pBlendState;
					pModel.pMaterial[pNode.nIdxMaterial].pBlendState = BlendState.AlphaBlend;
					DrawMesh(pModel, pAnimModel, iNode, objectTransform, diffuseColor);
					// Restores in reverse order so the material is left as it was before this
					// call.
					pModel.pMaterial[pNode.nIdxMaterial].pBlendState = oldStates;
					effect.Alpha = oldAlpha;
				}
			}
		}

		/// <summary>
		/// Derives each plane by adding or subtracting one of the first three matrix columns to or
		/// from the fourth, then divides all four coefficients by the length of (a, b, c). After
		/// that, a·x + b·y + c·z + d is the signed distance of a world point from the plane,
		/// positive on the inner side.
		/// </summary>
		private static void CalculateFrustumPlanes()
		{
			/* RIGHT  */


			/*
				M11 M12 M13 M14
				M21 M22 M23 M24
				M31 M32 M33 M34
				M41 M42 M43 M44
			*/


			FrustumPlanes[0, 0] = ViewProjectionMatrix.M14 - ViewProjectionMatrix.M11;
			FrustumPlanes[0, 1] = ViewProjectionMatrix.M24 - ViewProjectionMatrix.M21;
			FrustumPlanes[0, 2] = ViewProjectionMatrix.M34 - ViewProjectionMatrix.M31;
			FrustumPlanes[0, 3] = ViewProjectionMatrix.M44 - ViewProjectionMatrix.M41;
			// Normalisation example: coefficients (0, 3, 4, 10) have a normal length of 5 and
			// become (0, 0.6, 0.8, 2), so a point's result is its true distance.
			float z = (float)Math.Sqrt(FrustumPlanes[0, 0] * FrustumPlanes[0, 0] +
						FrustumPlanes[0, 1] * FrustumPlanes[0, 1] +
						FrustumPlanes[0, 2] * FrustumPlanes[0, 2]);
			FrustumPlanes[0, 0] /= z;
			FrustumPlanes[0, 1] /= z;
			FrustumPlanes[0, 2] /= z;
			FrustumPlanes[0, 3] /= z;

			/* LEFT */
			FrustumPlanes[1, 0] = ViewProjectionMatrix.M14 + ViewProjectionMatrix.M11;
			FrustumPlanes[1, 1] = ViewProjectionMatrix.M24 + ViewProjectionMatrix.M21;
			FrustumPlanes[1, 2] = ViewProjectionMatrix.M34 + ViewProjectionMatrix.M31;
			FrustumPlanes[1, 3] = ViewProjectionMatrix.M44 + ViewProjectionMatrix.M41;
			z = (float)Math.Sqrt(FrustumPlanes[1, 0] * FrustumPlanes[1, 0] +
						FrustumPlanes[1, 1] * FrustumPlanes[1, 1] +
						FrustumPlanes[1, 2] * FrustumPlanes[1, 2]);
			FrustumPlanes[1, 0] /= z;
			FrustumPlanes[1, 1] /= z;
			FrustumPlanes[1, 2] /= z;
			FrustumPlanes[1, 3] /= z;

			/* BOTTOM */
			FrustumPlanes[2, 0] = ViewProjectionMatrix.M14 + ViewProjectionMatrix.M12;
			FrustumPlanes[2, 1] = ViewProjectionMatrix.M24 + ViewProjectionMatrix.M22;
			FrustumPlanes[2, 2] = ViewProjectionMatrix.M34 + ViewProjectionMatrix.M32;
			FrustumPlanes[2, 3] = ViewProjectionMatrix.M44 + ViewProjectionMatrix.M42;
			z = (float)Math.Sqrt(FrustumPlanes[2, 0] * FrustumPlanes[2, 0] +
						FrustumPlanes[2, 1] * FrustumPlanes[2, 1] +
						FrustumPlanes[2, 2] * FrustumPlanes[2, 2]);
			FrustumPlanes[2, 0] /= z;
			FrustumPlanes[2, 1] /= z;
			FrustumPlanes[2, 2] /= z;
			FrustumPlanes[2, 3] /= z;

			/* TOP */
			FrustumPlanes[3, 0] = ViewProjectionMatrix.M14 - ViewProjectionMatrix.M12;
			FrustumPlanes[3, 1] = ViewProjectionMatrix.M24 - ViewProjectionMatrix.M22;
			FrustumPlanes[3, 2] = ViewProjectionMatrix.M34 - ViewProjectionMatrix.M32;
			FrustumPlanes[3, 3] = ViewProjectionMatrix.M44 - ViewProjectionMatrix.M42;
			z = (float)Math.Sqrt(FrustumPlanes[3, 0] * FrustumPlanes[3, 0] +
						FrustumPlanes[3, 1] * FrustumPlanes[3, 1] +
						FrustumPlanes[3, 2] * FrustumPlanes[3, 2]);
			FrustumPlanes[3, 0] /= z;
			FrustumPlanes[3, 1] /= z;
			FrustumPlanes[3, 2] /= z;
			FrustumPlanes[3, 3] /= z;

			/* BACK */
			FrustumPlanes[4, 0] = ViewProjectionMatrix.M14 - ViewProjectionMatrix.M13;
			FrustumPlanes[4, 1] = ViewProjectionMatrix.M24 - ViewProjectionMatrix.M23;
			FrustumPlanes[4, 2] = ViewProjectionMatrix.M34 - ViewProjectionMatrix.M33;
			FrustumPlanes[4, 3] = ViewProjectionMatrix.M44 - ViewProjectionMatrix.M43;
			z = (float)Math.Sqrt(FrustumPlanes[4, 0] * FrustumPlanes[4, 0] +
						FrustumPlanes[4, 1] * FrustumPlanes[4, 1] +
						FrustumPlanes[4, 2] * FrustumPlanes[4, 2]);
			FrustumPlanes[4, 0] /= z;
			FrustumPlanes[4, 1] /= z;
			FrustumPlanes[4, 2] /= z;
			FrustumPlanes[4, 3] /= z;

			/* FRONT */
			FrustumPlanes[5, 0] = ViewProjectionMatrix.M14 + ViewProjectionMatrix.M13;
			FrustumPlanes[5, 1] = ViewProjectionMatrix.M24 + ViewProjectionMatrix.M23;
			FrustumPlanes[5, 2] = ViewProjectionMatrix.M34 + ViewProjectionMatrix.M33;
			FrustumPlanes[5, 3] = ViewProjectionMatrix.M44 + ViewProjectionMatrix.M43;
			z = (float)Math.Sqrt(FrustumPlanes[5, 0] * FrustumPlanes[5, 0] +
						FrustumPlanes[5, 1] * FrustumPlanes[5, 1] +
						FrustumPlanes[5, 2] * FrustumPlanes[5, 2]);
			FrustumPlanes[5, 0] /= z;
			FrustumPlanes[5, 1] /= z;
			FrustumPlanes[5, 2] /= z;
			FrustumPlanes[5, 3] /= z;
		}

		/// <summary>
		/// Takes effect for culling and screen mapping only at the next Begin, and immediately for
		/// the matrices given to effects in DrawMesh.
		/// </summary>
		public static void SetProjection(Matrix pMat)
		{
			ProjectionMatrix = pMat;
		}

		public static void SetProjection(float left, float right, float top, float bottom, float zNearPlane, float zFarPlane)
		{
			ProjectionMatrix = Matrix.CreateOrthographic(left, right, top, bottom, zNearPlane, zFarPlane);
		}

		/// <summary>
		/// Angle, aspect ratio and near and far distances go straight to
		/// CreatePerspectiveFieldOfView.
		/// </summary>
		public static void SetProjection(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
		{
			ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance);
		}

		public static void SetView(Matrix vMat)
		{
			ViewMatrix = vMat;
		}

		/// <summary>
		/// Builds a look-at view from the camera position toward the target using the given up
		/// vector.
		/// </summary>
		public static void SetView(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			ViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraTarget, cameraUpVector);
		}

		public static void Clear(float r, float b, float g)
		{

		}

		public static int GetNumLights()
		{
			return NumLights;
		}

		/// <summary>
		/// No range check: an id of 3 or more throws, and an id at or above NumLights can return an
		/// older light or null.
		/// </summary>
		public static N3DLight GetLight(int id)
		{
			return Lights[id];
		}

		/// <summary>
		/// Returns the first of the current lights whose name compares equal, or null when none
		/// does. A null name throws when CompareTo is called on it.
		/// </summary>
		public static N3DLight GetLight(String name)
		{
			for (int i = 0; i < NumLights; i++)
			{
				if (name.CompareTo(Lights[i].m_lightName) == 0)
				{
					return Lights[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Lights holds three entries, so lightModel.nNumLight must be at most three. Light i takes
		/// its name from its node, which comes after the mesh nodes, and its alpha is forced to 1.
		/// Entries beyond the new count keep older lights, but loops bounded by NumLights ignore
		/// them.
		/// </summary>
		public static bool SetLights(N3DModel lightModel)
		{
			// This count bounds every light loop in the class, including the effect setup in
			// DrawMesh.
			NumLights = lightModel.nNumLight;

			for (int i = 0; i < NumLights; i++)
			{
				N3DModelLight light = lightModel.pLight[i];

				Vector3 vLightDir = new Vector3();
				Vector3 vLightPos = new Vector3();
				Color color = new Color();

				// Position and direction come from the model's own lookup for light i, while
				// colour, type, attenuation and falloff are read from pLight[i].
				lightModel.GetLight(ref vLightPos, ref vLightDir, i);

				color.R = light.pfColor.R;
				color.G = light.pfColor.G;
				color.B = light.pfColor.B;
				color.Alpha = 1;

				Lights[i] = new N3DLight(light.eType, color, vLightDir, vLightPos);
				Lights[i].m_constantAttenuation = light.fConstantAttenuation;
				Lights[i].m_linearAttenuation = light.fLinearAttenuation;
				Lights[i].m_quadraticAttenuation = light.fQuadraticAttenuation;
				Lights[i].m_falloffAngle = light.fFalloffAngle;
				Lights[i].m_falloffExponent = light.fFalloffExponent;
				// Node names are read at nNumMeshNode + i, so the model must list one node per
				// light directly after its mesh nodes.
				Lights[i].m_lightName = lightModel.pNode[lightModel.nNumMeshNode + i].pszName;
			}
			return true;
		}

		/// <summary>
		/// Changes only the m_enabled flag. The basic effect paths check it on the next draw; the
		/// environment-map path does not.
		/// </summary>
		public static void EnableLights(bool enable)
		{
			for (int i = 0; i < NumLights; i++)
			{
				Lights[i].Enable(enable);
			}
		}

		/// <summary>
		/// Returns true after toggling the first light whose name matches, and false when no
		/// current light has that name.
		/// </summary>
		public static bool EnableLight(String name, bool enable)
		{
			for (int i = 0; i < NumLights; ++i)
			{
				if (Lights[i] != null && name.CompareTo(Lights[i].m_lightName) == 0)
				{
					Lights[i].Enable(enable);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Copies all four channels into the stored colour, including alpha, which DrawMesh does
		/// not pass on.
		/// </summary>
		public static void SetAmbientColor(Color aColor)
		{
			AmbientColor.R = aColor.R;
			AmbientColor.G = aColor.G;
			AmbientColor.B = aColor.B;
			AmbientColor.Alpha = aColor.Alpha;
		}

		/// <summary>
		/// Uses the camera at index in the model to set the view. It always returns true, and the
		/// frustum follows only at the next Begin.
		/// </summary>
		public static bool SetCamera(N3DModel cameraModel, int index)
		{
			Vector3 camera_location;
			Vector3 target_location;
			Vector3 up;
			cameraModel.GetCamera(out camera_location, out target_location, out up, index);

			SetView(camera_location, target_location, up);
			return true;
		}

		public static void SetShadowMappingTexture(Texture2D shadow)
		{
		}

		/// <summary>
		/// Caches the view-projection product and rebuilds the frustum planes. SetView and
		/// SetProjection must therefore be called before Begin for culling and Convert3DPointTo2D
		/// to use the current camera. With a render buffer, drawing goes to a target of the
		/// buffer's size, cleared to black, until End; the buffer's own target once it has one.
		/// </summary>
		public static bool Begin(Texture2D renderBuffer)
		{
			GraphicsDevice device = XnaGame.Instance.GraphicsDevice;

			// Front maps to clockwise culling, Back to counter-clockwise culling and FrontBack to
			// no culling; any other value leaves the rasterizer state unchanged. SetCullingMode
			// applies the same mapping.
			switch (CullingMode)
			{
				case N3DCullingMode.Front:
					device.RasterizerState = RasterizerState.CullClockwise;
					break;

				case N3DCullingMode.Back:
					device.RasterizerState = RasterizerState.CullCounterClockwise;
					break;

				case N3DCullingMode.FrontBack:
					device.RasterizerState = RasterizerState.CullNone;
					break;
			}

			if (renderBuffer != null)
			{
				RenderTexture = renderBuffer;
				// A buffer already holding the target from an earlier End draws into it again.
				RenderTarget = RenderTexture.GetTexId() as RenderTarget2D;
				if (RenderTarget == null)
				{
					RenderTarget = new RenderTarget2D(device, (int)RenderTexture.GetWidth(), (int)RenderTexture.GetHeight());
				}
				device.SetRenderTarget(RenderTarget);

				// Only the colour target is cleared to black, and only when rendering to a buffer.
				device.Clear(Microsoft.Xna.Framework.Color.Black);
			}

			// View first, then projection, which is the order the plane extraction and
			// Convert3DPointTo2D expect.
			ViewProjectionMatrix = Matrix.Multiply(ViewMatrix, ProjectionMatrix);
			CalculateFrustumPlanes();

			return true;
		}

		public static bool Begin()
		{
			return Begin(null);
		}

		/// <summary>
		/// Ends rendering to a buffer if one was active, and always leaves the non-writing depth
		/// state in place.
		/// </summary>
		public static void End()
		{
			GraphicsDevice device = XnaGame.Instance.GraphicsDevice;
			if (RenderTexture != null)
			{
				// The buffer keeps the render target as its texture, so Begin finds and reuses it
				// on the next call with the same buffer.
				RenderTexture.m_texture = RenderTarget;
				device.SetRenderTarget(null);
				RenderTexture = null;
			}
			// After End, depth writes stay off until DrawModel or another caller sets OpaqueDraw.
			device.DepthStencilState = TranslucentDraw;
		}

		/// <summary>
		/// Projects a world point with the view-projection matrix cached in Begin, divides by W,
		/// and maps the result to viewport pixels with Y pointing down. No check is made for points
		/// behind the camera.
		/// </summary>
		public static Vector2 Convert3DPointTo2D(Vector3 inVec)
		{
			GraphicsDevice device = XnaGame.Instance.GraphicsDevice;

			Vector4 vec = new Vector4(inVec.X, inVec.Y, inVec.Z, 1.0f);
			vec.Transform(ViewProjectionMatrix);

			// A W of exactly zero is replaced by a tiny value so that the divide below produces a
			// very large coordinate rather than infinity or NaN.
			if (vec.W == 0.0f)
				vec.W = 0.000001f;

			Vector3 pos = new Vector3(vec.X / vec.W, vec.Y / vec.W, vec.Z / vec.W);
			// Example with an 800 by 600 viewport: X = 0.5 gives (int)(0.5 · 400.5) = 200, plus
			// 400 = 600; Y = 0.5 gives (int)(-0.5 · 300.5) = -150, plus 300 = 150. The int cast
			// truncates toward zero before the half-size offset is added.
			return new Vector2((int)(pos.X * ((device.Viewport.Width / 2.0f) + 0.5f)) + (device.Viewport.Width / 2.0f),
							   (int)(-pos.Y * ((device.Viewport.Height / 2.0f) + 0.5f)) + (device.Viewport.Height / 2.0f));
		}

		/// <summary>
		/// Unprojects the screen point at depth 0 and depth 1 with the given matrices and an
		/// identity world, giving two world points on the near and far planes. The ray starts at
		/// the near point and points toward the far one with unit length.
		/// </summary>
		public static Ray GetRay(Vector2 screenCoordinate, Matrix view, Matrix projection)
		{
			GraphicsDevice device = XnaGame.Instance.GraphicsDevice;

			Microsoft.Xna.Framework.Vector3 vec1 = new Microsoft.Xna.Framework.Vector3();
			Microsoft.Xna.Framework.Vector3 vec2 = new Microsoft.Xna.Framework.Vector3();

			Viewport viewport = device.Viewport;

			// The screen coordinate is in viewport pixels, the space Convert3DPointTo2D produces.
			vec1 = viewport.Unproject(new Microsoft.Xna.Framework.Vector3(screenCoordinate.X, screenCoordinate.Y, 0.0f),
				projection.GetXnaMatrix(),
				view.GetXnaMatrix(),
				Microsoft.Xna.Framework.Matrix.Identity);
			vec2 = device.Viewport.Unproject(new Microsoft.Xna.Framework.Vector3(screenCoordinate.X, screenCoordinate.Y, 1.0f),
				projection.GetXnaMatrix(),
				view.GetXnaMatrix(),
				Microsoft.Xna.Framework.Matrix.Identity);

			// Normalize leaves a zero vector unusable, which would happen only if both unprojected
			// points coincide.
			Microsoft.Xna.Framework.Vector3 result = vec2 - vec1;
			result.Normalize();

			return new Ray(new Vector3(vec1.X, vec1.Y, vec1.Z), new Vector3(result.X, result.Y, result.Z));
		}

		/// <summary>
		/// Same as the overload above, but uses the current ViewMatrix and ProjectionMatrix.
		/// </summary>
		public static Ray GetRay(Vector2 screenCoordinate)
		{
			GraphicsDevice device = XnaGame.Instance.GraphicsDevice;
			Microsoft.Xna.Framework.Matrix view = ViewMatrix.GetXnaMatrix();
			Microsoft.Xna.Framework.Matrix projection = ProjectionMatrix.GetXnaMatrix();

			Microsoft.Xna.Framework.Vector3 vec1 = new Microsoft.Xna.Framework.Vector3();
			Microsoft.Xna.Framework.Vector3 vec2 = new Microsoft.Xna.Framework.Vector3();

			Viewport viewport = device.Viewport;

			vec1 = viewport.Unproject(new Microsoft.Xna.Framework.Vector3(screenCoordinate.X, screenCoordinate.Y, 0.0f),
				projection,
				view,
				Microsoft.Xna.Framework.Matrix.Identity);
			vec2 = device.Viewport.Unproject(new Microsoft.Xna.Framework.Vector3(screenCoordinate.X, screenCoordinate.Y, 1.0f),
				projection,
				view,
				Microsoft.Xna.Framework.Matrix.Identity);

			Microsoft.Xna.Framework.Vector3 result = vec2 - vec1;
			result.Normalize();

			return new Ray(new Vector3(vec1.X, vec1.Y, vec1.Z), new Vector3(result.X, result.Y, result.Z));
		}

		/// <summary>
		/// Records the mode and applies it to the device at once, so there is no need to wait for
		/// Begin.
		/// </summary>
		public static void SetCullingMode(N3DCullingMode mode)
		{
			GraphicsDevice device = XnaGame.Instance.GraphicsDevice;

			CullingMode = mode;
			switch (CullingMode)
			{
				case N3DCullingMode.Front:
					device.RasterizerState = RasterizerState.CullClockwise;
					break;

				case N3DCullingMode.Back:
					device.RasterizerState = RasterizerState.CullCounterClockwise;
					break;

				case N3DCullingMode.FrontBack:
					device.RasterizerState = RasterizerState.CullNone;
					break;
			}
		}

		public static void EnableState(N3DState state)
		{

		}

		public static void DisableState(N3DState state)
		{

		}

		/// <summary>
		/// This and the next three setters only store values, which DrawMesh copies into each
		/// effect on its next draw.
		/// </summary>
		public static void EnabledFog(bool on)
		{
			FogEnabled = on;
		}

		public static void FogStart(float start)
		{
			FogStartZ = start;
		}

		public static void FogEnd(float end)
		{
			FogEndZ = end;
		}

		public static void FogColor(Color color)
		{
			FogColorZ = color;
		}

		#endregion
	}
}
