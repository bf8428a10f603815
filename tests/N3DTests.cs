/*
 * Tests the POD scene loader and 3D model runtime end to end. Each case builds a small scene with
 * PodWriter, serializes it to bytes, and reads it back through PodReader into an N3DModel. It then
 * checks nodes, meshes, materials, transforms, unit scaling, face winding and rendering. Read sets
 * the global model units to 0.1 before every read, and the Graphics collection keeps these tests
 * from running at the same time as others in that collection. The drawing test writes its model
 * and texture into the content folder first, renders through a TestHost device and reads back the
 * pixels.
 */
using System;
using System.IO;
using ContentGen;
using Microsoft.Xna.Framework.Graphics;
using Noodles.N3D;
using Xunit;

namespace Tests
{
    [Collection("Graphics")]
    public class N3DTests
    {
        // A textured quad (mesh node "table"), a directional light ("sun"), a rotated root and a
        // locator under it. The nodes are listed out of engine order on purpose.
        internal static PodWriter.Scene SmallScene()
        {
            PodWriter.Scene s = new PodWriter.Scene();
            s.Textures.Add("foo/table.png");
            s.Materials.Add(new PodWriter.Material { Name = "top", Texture = 0, Diffuse = new[] { 1f, 0.5f, 0.25f } });
            // Four corners of a 2x2 quad in the y=0 plane, all normals +Y; vertex 2 is (1,0,-1)
            // with UV (1,1), which the first test reads back.
            s.Meshes.Add(new PodWriter.Mesh
            {
                Positions = new float[] { -1, 0, 1, 1, 0, 1, 1, 0, -1, -1, 0, -1 },
                Normals = new float[] { 0, 1, 0, 0, 1, 0, 0, 1, 0, 0, 1, 0 },
                UVs = new float[] { 0, 0, 1, 0, 1, 1, 0, 1 },
                Indices = new ushort[] { 0, 1, 2, 0, 2, 3 }
            });
            s.Lights.Add(new PodWriter.Light { Type = PodWriter.LightDirectional });
            // pin1 is listed before its parent root, so parent lookup by name is exercised
            // regardless of written order.
            s.Nodes.Add(new PodWriter.Node { Name = "pin1", Parent = "root", Position = new[] { 1f, 2f, 3f } });
            // A unit quaternion (x, y, z, w) for 90 degrees about Y: sin and cos of 45 degrees,
            // half the angle.
            s.Nodes.Add(new PodWriter.Node { Name = "root", Position = new[] { 10f, 0f, 0f }, Rotation = new[] { 0f, (float)Math.Sin(Math.PI / 4), 0f, (float)Math.Cos(Math.PI / 4) } });
            s.Nodes.Add(new PodWriter.Node { Name = "sun", Light = 0 });
            s.Nodes.Add(new PodWriter.Node { Name = "table", Mesh = 0, Material = 0 });
            return s;
        }

        /// <summary>
        /// Units are set before reading because the reader scales positions by the file's units
        /// over these model units; CalculateBoundaries fills the box and sphere that GetBoundingBox
        /// and GetBoundingSphere return later.
        /// </summary>
        static N3DModel Read(byte[] pod)
        {
            N3DPODModelUnits.SetUnits(0.1f);
            N3DModel model = new N3DModel();
            Assert.True(PodReader.ReadScenePODFromStream(model, new Noodles.IO.MemoryStream(pod), false));
            model.CalculateBoundaries();
            return model;
        }

        [Fact]
        public void ReaderFillsNodesMeshMaterialTextureAndLight()
        {
            N3DModel m = Read(PodWriter.Write(SmallScene()));

            // Four nodes with one mesh node; the reader puts the mesh node table first and the
            // light node sun second, whatever order they were written in.
            Assert.Equal(4, m.nNumNode);
            Assert.Equal(1, m.nNumMeshNode);
            Assert.Equal("table", m.pNode[0].pszName);
            Assert.Equal("sun", m.pNode[1].pszName);
            Assert.Equal(0, m.pNode[0].nIdxMaterial);
            Assert.Equal(m.GetNodeIndex("root"), m.pNode[m.GetNodeIndex("pin1")].nIdxParent);

            // Six indices make two faces; pInterleaved holds one record per vertex with position,
            // normal and UV together, so element 2 carries UV (1,1) and normal (0,1,0).
            Assert.Equal(4, m.pMesh[0].nNumVertex);
            Assert.Equal(2, m.pMesh[0].nNumFaces);
            Assert.Equal(new ushort[] { 0, 1, 2, 0, 2, 3 }, m.pMesh[0].sFaces.pUShort);
            Assert.Equal(1f, m.pMesh[0].pInterleaved[2].sUV.X);
            Assert.Equal(1f, m.pMesh[0].pInterleaved[2].sNormal.Y);

            Assert.Equal("top", m.pMaterial[0].pszName);
            Assert.Equal(0, m.pMaterial[0].nIdxTexDiffuse);
            // Opacity is never set in the scene yet reads as 1, and the diffuse (1, 0.5, 0.25)
            // arrives with 0.5 in G.
            Assert.Equal(1f, m.pMaterial[0].fMatOpacity);
            Assert.Equal(0.5f, m.pMaterial[0].pfMatDiffuse.G);
            Assert.Equal("foo/table.png", m.pTexture[0].pszName);
            Assert.Equal(N3DLightType.Directional, m.pLight[0].eType);

            // At these units the box spans the quad's corners, x and z from -1 to 1.
            Assert.Equal(-1f, m.GetBoundingBox().Min.X);
            Assert.Equal(1f, m.GetBoundingBox().Max.Z);
        }

        [Fact]
        public void NodeMatrixIsWorldTransformAndIdentityForUnknownNames()
        {
            N3DModel m = Read(PodWriter.Write(SmallScene()));

            // (1,2,3) turned 90 degrees about Y is (3,2,-1); the root then moves it by (10,0,0).
            Noodles.Matrix pin = m.GetNodeMatrix("pin1");
            // Translation lives in M41..M43; 13 shows the child's offset is rotated by root before
            // root's (10,0,0) is added.
            Assert.Equal(13f, pin.M41, 4);
            Assert.Equal(2f, pin.M42, 4);
            Assert.Equal(-1f, pin.M43, 4);

            // An unknown name gives the identity matrix rather than failing.
            Noodles.Matrix none = m.GetNodeMatrix("nothing");
            Assert.Equal(1f, none.M11);
            Assert.Equal(0f, none.M41);
        }

        [Fact]
        public void NodeWritesKeepTheFrameAndChildActorsFollowTheirParentsFrame()
        {
            PodWriter.Scene s = SmallScene();
            // The quad moved off the origin, to x 9..11: its bounding sphere is round its centre.
            s.Meshes[0].Positions = new float[] { 9, 0, 1, 11, 0, 1, 11, 0, -1, 9, 0, -1 };
            N3DModel m = Read(PodWriter.Write(s));
            // Corner (11,0,1) lies sqrt(1*1 + 1*1) from the centre (10,0,0), which gives the
            // radius.
            Assert.Equal(10f, m.GetBoundingSphere().Center.X, 4);
            Assert.Equal((float)Math.Sqrt(2), m.GetBoundingSphere().Radius, 4);

            // A node written while the model is at another frame leaves that frame as it was.
            m.SetFrame(2f);
            m.SetNodeMatrix("pin1", Noodles.Matrix.CreateTranslate(0, 1, 0));
            Assert.Equal(2f, m.GetFrame());

            // A child actor on a node of its parent is rebuilt when the parent's frame moves on.
            N3DActorObject parent = new N3DActorObject();
            // The parent actor draws model m and is initialized with no parent and no attach node.
            parent.SetModel(m);
            parent.Initialize("parent", null, null);
            N3DActorObject child = new N3DActorObject();
            // The child hangs from node pin1 of the parent, so its transform depends on the
            // parent's current frame.
            child.Initialize("child", parent, "pin1");
            try
            {
                // GetTransform builds the transform and clears UpdateTransform; the parent's
                // SetFrame must set it again on the child.
                child.GetTransform();
                Assert.False(child.UpdateTransform);
                parent.SetFrame(1f);
                Assert.True(child.UpdateTransform);
            }
            finally
            {
                // RemoveActor is static, so actors outlive the test unless removed; the finally
                // block runs it even when an assertion fails, child before parent.
                N3DActor.RemoveActor(child);
                N3DActor.RemoveActor(parent);
            }
        }

        [Fact]
        public void PositionsAreScaledByFileUnitsOverModelUnits()
        {
            PodWriter.Scene s = SmallScene();
            // With file units 1 over model units 0.1, every position is scaled by 10: vertex 1 x
            // goes from 1 to 10, and pin1's world x becomes 3*10 from the rotated offset plus
            // 10*10 from root, 130.
            s.Units = 1f;
            N3DModel m = Read(PodWriter.Write(s));

            Assert.Equal(10f, m.pMesh[0].pInterleaved[1].sVertex.X, 4);
            Assert.Equal(130f, m.GetNodeMatrix("pin1").M41, 3);
        }

        [Fact]
        public void ReaderRejectsAnotherFormatVersion()
        {
            byte[] pod = PodWriter.Write(SmallScene());
            // Byte 8+7 is the major digit of the version text, which therefore begins 8 bytes into
            // the file.
            pod[8 + 7] = (byte)'1'; // "AB.POD.2.0" -> "AB.POD.1.0"

            // A version mismatch makes the reader return false instead of throwing.
            Assert.False(PodReader.ReadScenePODFromStream(new N3DModel(), new Noodles.IO.MemoryStream(pod), false));
        }

        /// <summary>
        /// CCW keeps the written order; Outside and Both swap the first and third index of each
        /// face, so (0,1,2) becomes (2,1,0) and (0,2,3) becomes (3,2,0).
        /// </summary>
        [Theory]
        [InlineData(N3DModelFace.CCW, false)]
        [InlineData(N3DModelFace.Outside, true)]
        [InlineData(N3DModelFace.Both, true)]
        public void VerticesAndIndicesFollowTheFaceMode(N3DModelFace face, bool reversed)
        {
            PodWriter.Scene s = SmallScene();
            // A second mesh sharing the edge (1,0,-1)-(1,0,1) with the first.
            s.Meshes.Add(new PodWriter.Mesh { Positions = new float[] { 1, 0, 1, 2, 0, 1, 1, 0, -1 }, Indices = new ushort[] { 0, 1, 2 } });
            s.Nodes.Add(new PodWriter.Node { Name = "wing", Mesh = 1 });
            N3DModel m = Read(PodWriter.Write(s));

            Noodles.Vector3[] verts;
            int[] indices;
            // For one node the quad keeps its own 4 corners and 6 indices.
            m.GetNodeVerticesAndIndices("table", out verts, out indices, face);
            Assert.Equal(4, verts.Length);
            Assert.Equal(reversed ? new[] { 2, 1, 0, 3, 2, 0 } : new[] { 0, 1, 2, 0, 2, 3 }, indices);

            // Both meshes merged: the two shared corners appear once, the new corner is index 4.
            m.GetModelVerticesAndIndices(out verts, out indices, face);
            // Merging matches vertices by position: wing's (1,0,1) and (1,0,-1) reuse table's
            // indices 1 and 2, (2,0,1) is appended as 4, and wing's face follows table's six
            // indices.
            Assert.Equal(5, verts.Length);
            Assert.Equal(2f, verts[4].X);
            Assert.Equal(reversed ? new[] { 2, 4, 1 } : new[] { 1, 4, 2 }, indices[6..9]);
        }

        [Fact]
        public void DrawModelDrawsTheTexturedMeshOnScreen()
        {
            // N3DModel.Create loads from the content folder under the test's base directory, so
            // the model and its texture are written there first.
            string dir = Path.Combine(AppContext.BaseDirectory, "Content", "Models");
            Directory.CreateDirectory(dir);
            PodWriter.Scene s = SmallScene();
            // The texture entry is renamed to match the .xnb written below, which holds the red
            // 4x4 image.
            s.Textures[0] = "n3dtest_red.png";
            File.WriteAllBytes(Path.Combine(dir, "n3dtest.pod"), PodWriter.Write(s));
            File.WriteAllBytes(Path.Combine(dir, "n3dtest_red.xnb"), RedTextureXnb());
            // Create reads through the same global units as Read, so they are set before it too.
            N3DPODModelUnits.SetUnits(0.1f);

            using (TestHost game = new TestHost())
            {
                N3DModel model = N3DModel.Create("Models/n3dtest");
                Assert.NotNull(model);

                GraphicsDevice device = game.GraphicsDevice;
                device.Clear(Microsoft.Xna.Framework.Color.Black);
                // Looking straight down on the quad, which is counter-clockwise from above.
                Renderer.SetView(new Noodles.Vector3(0, 4, 0), new Noodles.Vector3(0, 0, 0), new Noodles.Vector3(0, 0, -1));
                // A 45-degree field of view from height 4 shows about 4*tan(22.5) = 1.66 either
                // side of centre, so the 2x2 quad covers the middle of the screen but not the
                // corner pixel.
                Renderer.SetProjection((float)(Math.PI / 4), device.Viewport.AspectRatio, 0.1f, 100f);
                // The scene's directional sun is handed to the renderer before drawing.
                Renderer.SetLights(model);
                Renderer.Begin();
                Renderer.DrawModel(model, null, Noodles.Matrix.CreateIdentity());
                Renderer.End();

                Microsoft.Xna.Framework.Color[] pixels = new Microsoft.Xna.Framework.Color[device.PresentationParameters.BackBufferWidth * device.PresentationParameters.BackBufferHeight];
                device.GetBackBufferData(pixels);
                // Length/2 is the start of the middle row when the height is even; adding half the
                // width picks that row's middle pixel.
                Microsoft.Xna.Framework.Color centre = pixels[pixels.Length / 2 + device.PresentationParameters.BackBufferWidth / 2];
                // The texture has no green or blue, so a red-dominant centre shows the textured
                // quad was drawn; pixel 0, the top-left corner, keeps the cleared black.
                Assert.True(centre.R > 100 && centre.G < 40 && centre.B < 40, "centre pixel " + centre);
                Assert.Equal(0, pixels[0].R + pixels[0].G + pixels[0].B);

                // A render buffer is drawn into again each frame, not given a new target.
                Noodles.Rendering.Texture2D buffer = Noodles.Rendering.Texture2D.CreateCachedTexture("Models/n3dtest_red");
                Renderer.Begin(buffer);
                Renderer.End();
                // GetTexId returns the platform texture behind the buffer; getting the same
                // instance after a second Begin shows the target is reused.
                Texture2D target = buffer.GetTexId();
                Renderer.Begin(buffer);
                Renderer.End();
                Assert.Same(target, buffer.GetTexId());

                // A material gets the effect it names, and a full blend factor stays full.
                s = SmallScene();
                // With the texture list emptied and material 0 pointing at no texture (-1),
                // material 0 gets a plain BasicEffect.
                s.Textures.Clear();
                s.Materials[0].Texture = -1;
                s.Materials.Add(new PodWriter.Material { Name = "chrome", Effect = "EnvironmentMap" });
                N3DModel m = Read(PodWriter.Write(s));
                // Blending is switched on after reading and before LoadBuffers and LoadEffects
                // build the effect and blend state from the material.
                m.pMaterial[1].nFlags |= N3DMaterialFlags.N3DMaterialEnableBlending;
                m.pMaterial[1].pfBlendFactor = new Noodles.Color(1f, 1f, 1f, 1f);
                m.LoadBuffers();
                m.LoadEffects();
                Assert.IsType<EnvironmentMapEffect>(m.pMaterial[1].pEffect);
                Assert.Equal(N3DEffectType.EnvironmentMap, m.pMaterial[1].nEffectType);
                // A blend factor of 1 in every channel must reach the blend state as full white.
                Assert.Equal(Microsoft.Xna.Framework.Color.White, m.pMaterial[1].pBlendState.BlendFactor);
                BasicEffect basic = Assert.IsType<BasicEffect>(m.pMaterial[0].pEffect);

                // Each draw takes the fog and the lights as they are switched now.
                Renderer.SetLights(m);
                // The same BasicEffect instance is checked after each DrawModel, so each draw must
                // copy the fog and light switches current at that moment onto it.
                Renderer.Begin();
                Renderer.EnabledFog(true);
                Renderer.DrawModel(m, null, Noodles.Matrix.CreateIdentity());
                Assert.True(basic.FogEnabled);
                Assert.True(basic.LightingEnabled && basic.DirectionalLight0.Enabled);
                Renderer.EnabledFog(false);
                Renderer.EnableLights(false);
                Renderer.DrawModel(m, null, Noodles.Matrix.CreateIdentity());
                Renderer.End();
                // After the second draw with fog and lights off, the effect shows both off rather
                // than keeping the first draw's state.
                Assert.False(basic.FogEnabled);
                Assert.False(basic.DirectionalLight0.Enabled);
            }
        }

        // A 4x4 red Texture2D in XNB form (format Color, one mip level).
        static byte[] RedTextureXnb()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // Magic, platform letter, version 5 and flag byte 0 take six bytes, so the file size
            // written next sits at offset 6.
            w.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', 5, 0 });
            // Placeholder for the file size, patched below once the length is known.
            w.Write(0);
            // One type reader, named without an assembly suffix and given reader version 0,
            // followed by a shared-resource count of 0.
            w.Write7BitEncodedInt(1);
            w.Write("Microsoft.Xna.Framework.Content.Texture2DReader");
            w.Write(0);
            w.Write7BitEncodedInt(0);
            // Reader index 1 (1-based) marks the primary object, then the texture follows: format,
            // width, height, level count and the level's byte count.
            w.Write7BitEncodedInt(1);
            w.Write((int)SurfaceFormat.Color);
            w.Write(4);
            w.Write(4);
            w.Write(1);
            // 64 bytes is 4*4 pixels at 4 bytes each.
            w.Write(64);
            for (int i = 0; i < 16; i++)
                w.Write(new byte[] { 255, 0, 0, 255 });
            w.Flush();
            byte[] xnb = ms.ToArray();
            // Writes the final length over the placeholder at offset 6.
            BitConverter.GetBytes(xnb.Length).CopyTo(xnb, 6);
            return xnb;
        }
    }
}
