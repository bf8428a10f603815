// PodWriter: writes a PowerVR POD scene file (version "AB.POD.2.0"), the format the engine's
// N3DModel reads through Noodles.N3D.PodReader. No dependencies beyond System.
//
// API
//   var s = new PodWriter.Scene();                 // Units = 0.1f by default, see below
//   s.Textures.Add("table");                       // texture names; the engine strips directory and
//                                                  // extension and loads Content/Models/<name>.xnb
//   s.Materials.Add(new PodWriter.Material { Name = "top", Texture = 0 });
//   s.Meshes.Add(new PodWriter.Mesh {
//       Positions = new float[] { x0,y0,z0, x1,y1,z1, ... },   // 3 floats per vertex (required)
//       Normals   = new float[] { ... },                       // 3 per vertex, or null (zeros)
//       UVs       = new float[] { u0,v0, u1,v1, ... },         // 2 per vertex, or null (zeros)
//       Indices   = new ushort[] { 0,1,2, ... } });             // triangle list, 3 per face,
//                                                               // counter-clockwise = front face
//   s.Lights.Add(new PodWriter.Light { Type = PodWriter.LightDirectional, Color = new[] { 1f, 1f, 1f } });
//   s.Nodes.Add(new PodWriter.Node { Name = "table", Mesh = 0, Material = 0 });     // mesh node
//   s.Nodes.Add(new PodWriter.Node { Name = "sun", Light = 0 });                    // light node
//   s.Nodes.Add(new PodWriter.Node { Name = "pin1", Position = new[] { 0f, 7f, -24f } }); // locator
//   byte[] pod = PodWriter.Write(s);
//
// Scene:    Background, Ambient (3 floats each, default 0); Units (float, default 0.1f); NumFrames
//           (default 0); Flags (default 0); lists Nodes, Meshes, Materials, Textures, Lights, Cameras.
//           Units: the reader scales every position by Units / N3DPODModelUnits. The game calls
//           N3DPODModelUnits.SetUnits(0.1f), so with Units = 0.1f coordinates come out as written.
// Node:     Name; Parent (name of the parent node, null = root); Mesh / Light / Camera (index into
//           that list, -1 = none; set at most one); Material (index, -1 = none: a mesh node without
//           a material is never drawn); Position (3 floats, default 0,0,0); Rotation (quaternion
//           x,y,z,w, default 0,0,0,1); Scale (3 floats, default 1,1,1). Local = Scale*Rotation*Translation.
//           Nodes may be given in any order: Write puts mesh nodes first, then light nodes (by light
//           index), then camera nodes (by camera index), then the rest, as the engine requires.
// Mesh:     Positions, Normals, UVs, Indices as above. Every mesh needs at least one triangle.
// Material: Name; Texture (index into Textures, -1 = untextured); Diffuse (3 floats, default 1,1,1);
//           Specular (default 0,0,0); Opacity (default 1); Shininess (default 0); Effect (null =
//           "Basic"); Flags (MaterialBlending = drawn in the translucent pass, with BlendSrc /
//           BlendDst / BlendOp, default SRC_ALPHA / ONE_MINUS_SRC_ALPHA / ADD).
// Light:    Type (LightPoint, LightDirectional, LightSpot; only directional lights light meshes);
//           Color (3 floats); Target (node index, -1); attenuation and falloff values. A light's
//           direction is its node's local -Y axis, so an unrotated light node shines straight down.
// Camera:   Fov (radians), Near, Far, Target (node index, -1).
// Write throws ArgumentException when a Parent name is not a node name.
using System;
using System.Collections.Generic;
using System.Text;

namespace ContentGen
{
    public static class PodWriter
    {
        public const int LightPoint = 0;
        public const int LightDirectional = 1;
        public const int LightSpot = 2;

        public const int MaterialBlending = 0x01;

        public const int BlendZero = 0;
        public const int BlendOne = 1;
        public const int BlendSrcAlpha = 0x0302;
        public const int BlendOneMinusSrcAlpha = 0x0303;
        public const int BlendOpAdd = 0x8006;

        public class Scene
        {
            public float[] Background = { 0f, 0f, 0f };
            public float[] Ambient = { 0f, 0f, 0f };
            public float Units = 0.1f;
            public int NumFrames = 0;
            public int Flags = 0;
            public List<Node> Nodes = new List<Node>();
            public List<Mesh> Meshes = new List<Mesh>();
            public List<Material> Materials = new List<Material>();
            public List<string> Textures = new List<string>();
            public List<Light> Lights = new List<Light>();
            public List<Camera> Cameras = new List<Camera>();
        }

        public class Node
        {
            public string Name;
            public string Parent;
            public int Mesh = -1;
            public int Light = -1;
            public int Camera = -1;
            public int Material = -1;
            public float[] Position = { 0f, 0f, 0f };
            public float[] Rotation = { 0f, 0f, 0f, 1f };
            public float[] Scale = { 1f, 1f, 1f };
        }

        public class Mesh
        {
            public float[] Positions;
            public float[] Normals;
            public float[] UVs;
            public ushort[] Indices;
        }

        public class Material
        {
            public string Name;
            public int Texture = -1;
            public float[] Diffuse = { 1f, 1f, 1f };
            public float[] Specular = { 0f, 0f, 0f };
            public float Opacity = 1f;
            public float Shininess = 0f;
            public string Effect;
            public int Flags = 0;
            public int BlendSrc = BlendSrcAlpha;
            public int BlendDst = BlendOneMinusSrcAlpha;
            public int BlendOp = BlendOpAdd;
        }

        public class Light
        {
            public int Type = LightDirectional;
            public float[] Color = { 1f, 1f, 1f };
            public int Target = -1;
            public float ConstantAttenuation = 1f;
            public float LinearAttenuation = 0f;
            public float QuadraticAttenuation = 0f;
            public float FalloffAngle = (float)Math.PI;
            public float FalloffExponent = 0f;
        }

        public class Camera
        {
            public float Fov = (float)(Math.PI / 4);
            public float Near = 0.1f;
            public float Far = 1000f;
            public int Target = -1;
        }

        // Block ids of the POD format; an end tag is the id with the top bit set.
        const uint EndTag = 0x80000000;
        const uint Version = 1000, SceneBlock = 1001;
        const uint ClearColour = 2000, AmbientColour = 2001, NumCamera = 2002, NumLight = 2003, NumMesh = 2004,
            NumNode = 2005, NumMeshNode = 2006, NumTexture = 2007, NumMaterial = 2008, NumFrame = 2009,
            CameraBlock = 2010, LightBlock = 2011, MeshBlock = 2012, NodeBlock = 2013, TextureBlock = 2014,
            MaterialBlock = 2015, SceneFlags = 2016, SceneUnits = 2019;
        const uint MatName = 3000, MatTexDiffuse = 3001, MatOpacity = 3002, MatDiffuse = 3004, MatSpecular = 3005,
            MatShininess = 3006, MatEffectName = 3008, MatBlendSrcRGB = 3018, MatBlendSrcA = 3019,
            MatBlendDstRGB = 3020, MatBlendDstA = 3021, MatBlendOpRGB = 3022, MatBlendOpA = 3023, MatFlags = 3026;
        const uint TexName = 4000;
        const uint NodeIdx = 5000, NodeName = 5001, NodeIdxMat = 5002, NodeIdxParent = 5003, NodeAnimPos = 5007,
            NodeAnimRot = 5008, NodeAnimScale = 5009, NodeAnimFlags = 5012;
        const uint MeshNumVtx = 6000, MeshNumFaces = 6001, MeshNumUVW = 6002, MeshFaces = 6003, MeshNumStrips = 6005,
            MeshVtx = 6006, MeshNor = 6007, MeshUVW = 6010, MeshInterleaved = 6014;
        const uint LightIdxTgt = 7000, LightColour = 7001, LightType = 7002, LightConstAtt = 7003, LightLinAtt = 7004,
            LightQuadAtt = 7005, LightFalloffAngle = 7006, LightFalloffExp = 7007;
        const uint CamIdxTgt = 8000, CamFOV = 8001, CamFar = 8002, CamNear = 8003;
        const uint DataType = 9000, DataN = 9001, DataStride = 9002, DataData = 9003;
        const int TypeFloat = 1, TypeUnsignedShort = 3;
        const int Stride = 32; // position 3f, normal 3f, uv 2f

        public static byte[] Write(Scene scene)
        {
            // Engine node order: mesh nodes, light nodes by light index, camera nodes by camera index, the rest.
            List<Node> nodes = new List<Node>();
            foreach (Node n in scene.Nodes) if (n.Mesh >= 0) nodes.Add(n);
            int meshNodes = nodes.Count;
            for (int i = 0; i < scene.Lights.Count; i++)
                foreach (Node n in scene.Nodes) if (n.Mesh < 0 && n.Light == i) nodes.Add(n);
            for (int i = 0; i < scene.Cameras.Count; i++)
                foreach (Node n in scene.Nodes) if (n.Mesh < 0 && n.Light < 0 && n.Camera == i) nodes.Add(n);
            foreach (Node n in scene.Nodes) if (!nodes.Contains(n)) nodes.Add(n);

            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.IO.BinaryWriter w = new System.IO.BinaryWriter(ms);

            WriteString(w, Version, "AB.POD.2.0");
            Tag(w, SceneBlock, 0);
            Floats(w, ClearColour, scene.Background);
            Floats(w, AmbientColour, scene.Ambient);
            Int(w, NumCamera, scene.Cameras.Count);
            Int(w, NumLight, scene.Lights.Count);
            Int(w, NumMesh, scene.Meshes.Count);
            Int(w, NumNode, nodes.Count);
            Int(w, NumMeshNode, meshNodes);
            Int(w, NumTexture, scene.Textures.Count);
            Int(w, NumMaterial, scene.Materials.Count);
            Int(w, NumFrame, scene.NumFrames);
            Int(w, SceneFlags, scene.Flags);
            Floats(w, SceneUnits, new float[] { scene.Units });

            foreach (Camera c in scene.Cameras)
            {
                Tag(w, CameraBlock, 0);
                Int(w, CamIdxTgt, c.Target);
                Floats(w, CamFOV, new float[] { c.Fov });
                Floats(w, CamFar, new float[] { c.Far });
                Floats(w, CamNear, new float[] { c.Near });
                Tag(w, CameraBlock | EndTag, 0);
            }

            foreach (Light l in scene.Lights)
            {
                Tag(w, LightBlock, 0);
                Int(w, LightIdxTgt, l.Target);
                Floats(w, LightColour, l.Color);
                Int(w, LightType, l.Type);
                Floats(w, LightConstAtt, new float[] { l.ConstantAttenuation });
                Floats(w, LightLinAtt, new float[] { l.LinearAttenuation });
                Floats(w, LightQuadAtt, new float[] { l.QuadraticAttenuation });
                Floats(w, LightFalloffAngle, new float[] { l.FalloffAngle });
                Floats(w, LightFalloffExp, new float[] { l.FalloffExponent });
                Tag(w, LightBlock | EndTag, 0);
            }

            foreach (Mesh m in scene.Meshes)
            {
                int numVtx = m.Positions.Length / 3;
                byte[] interleaved = new byte[numVtx * Stride];
                for (int v = 0; v < numVtx; v++)
                {
                    for (int k = 0; k < 3; k++)
                        BitConverter.GetBytes(m.Positions[v * 3 + k]).CopyTo(interleaved, v * Stride + k * 4);
                    for (int k = 0; k < 3 && m.Normals != null; k++)
                        BitConverter.GetBytes(m.Normals[v * 3 + k]).CopyTo(interleaved, v * Stride + 12 + k * 4);
                    for (int k = 0; k < 2 && m.UVs != null; k++)
                        BitConverter.GetBytes(m.UVs[v * 2 + k]).CopyTo(interleaved, v * Stride + 24 + k * 4);
                }
                byte[] faces = new byte[m.Indices.Length * 2];
                for (int i = 0; i < m.Indices.Length; i++)
                    BitConverter.GetBytes(m.Indices[i]).CopyTo(faces, i * 2);

                Tag(w, MeshBlock, 0);
                Int(w, MeshNumVtx, numVtx);
                Int(w, MeshNumFaces, m.Indices.Length / 3);
                Int(w, MeshNumUVW, 1);
                Int(w, MeshNumStrips, 0);
                Bytes(w, MeshInterleaved, interleaved);
                Data(w, MeshFaces, TypeUnsignedShort, 1, 2, faces);
                Data(w, MeshVtx, TypeFloat, 3, Stride, BitConverter.GetBytes(0));
                Data(w, MeshNor, TypeFloat, 3, Stride, BitConverter.GetBytes(12));
                Data(w, MeshUVW, TypeFloat, 2, Stride, BitConverter.GetBytes(24));
                Tag(w, MeshBlock | EndTag, 0);
            }

            foreach (Node n in nodes)
            {
                int parent = -1;
                if (n.Parent != null)
                {
                    parent = nodes.FindIndex(p => p.Name == n.Parent);
                    if (parent < 0)
                        throw new ArgumentException("PodWriter: node '" + n.Name + "' has unknown parent '" + n.Parent + "'");
                }
                int idx = n.Mesh >= 0 ? n.Mesh : n.Light >= 0 ? n.Light : n.Camera;
                Tag(w, NodeBlock, 0);
                Int(w, NodeIdx, idx);
                WriteString(w, NodeName, n.Name ?? "");
                Int(w, NodeIdxMat, n.Material);
                Int(w, NodeIdxParent, parent);
                Int(w, NodeAnimFlags, 0);
                Floats(w, NodeAnimPos, n.Position);
                Floats(w, NodeAnimRot, n.Rotation);
                Floats(w, NodeAnimScale, new float[] { n.Scale[0], n.Scale[1], n.Scale[2], 0f, 0f, 0f, 0f });
                Tag(w, NodeBlock | EndTag, 0);
            }

            foreach (string t in scene.Textures)
            {
                Tag(w, TextureBlock, 0);
                WriteString(w, TexName, t);
                Tag(w, TextureBlock | EndTag, 0);
            }

            foreach (Material m in scene.Materials)
            {
                Tag(w, MaterialBlock, 0);
                WriteString(w, MatName, m.Name ?? "");
                Int(w, MatTexDiffuse, m.Texture);
                Floats(w, MatOpacity, new float[] { m.Opacity });
                Floats(w, MatDiffuse, m.Diffuse);
                Floats(w, MatSpecular, m.Specular);
                Floats(w, MatShininess, new float[] { m.Shininess });
                if (m.Effect != null)
                    WriteString(w, MatEffectName, m.Effect);
                Int(w, MatFlags, m.Flags);
                Int(w, MatBlendSrcRGB, m.BlendSrc);
                Int(w, MatBlendSrcA, m.BlendSrc);
                Int(w, MatBlendDstRGB, m.BlendDst);
                Int(w, MatBlendDstA, m.BlendDst);
                Int(w, MatBlendOpRGB, m.BlendOp);
                Int(w, MatBlendOpA, m.BlendOp);
                Tag(w, MaterialBlock | EndTag, 0);
            }

            Tag(w, SceneBlock | EndTag, 0);
            w.Flush();
            return ms.ToArray();
        }

        static void Tag(System.IO.BinaryWriter w, uint id, int length)
        {
            w.Write(id);
            w.Write((uint)length);
        }

        static void Int(System.IO.BinaryWriter w, uint id, int value)
        {
            Tag(w, id, 4);
            w.Write(value);
        }

        static void Floats(System.IO.BinaryWriter w, uint id, float[] values)
        {
            Tag(w, id, values.Length * 4);
            foreach (float f in values) w.Write(f);
        }

        static void Bytes(System.IO.BinaryWriter w, uint id, byte[] data)
        {
            Tag(w, id, data.Length);
            w.Write(data);
        }

        static void WriteString(System.IO.BinaryWriter w, uint id, string s)
        {
            byte[] b = Encoding.ASCII.GetBytes(s + "\0");
            Bytes(w, id, b);
        }

        // A vertex data block: type, component count, stride, then the data (for interleaved
        // meshes the data is the 4-byte offset of the element in the interleaved vertex).
        static void Data(System.IO.BinaryWriter w, uint id, int type, int n, int stride, byte[] data)
        {
            Tag(w, id, 0);
            Int(w, DataType, type);
            Int(w, DataN, n);
            Int(w, DataStride, stride);
            Bytes(w, DataData, data);
            Tag(w, id | EndTag, 0);
        }
    }
}
