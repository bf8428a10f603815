using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ContentGen
{
	/// <summary>
	/// Reads a model description (Content/Models/&lt;name&gt;.xml) and writes it as a POD file through
	/// PodWriter. Coordinates are world units (the POD is written with Units 0.1, which the game's
	/// own units cancel). The format:
	///
	///   &lt;model&gt;
	///     &lt;texture name="table"/&gt;                      Content/Models/table.xnb; listed in order
	///     &lt;material name="top" texture="table"/&gt;       texture omitted = untextured
	///     &lt;node name="top" material="top"&gt;             a mesh node: its shapes become one mesh
	///       &lt;box min="x y z" max="x y z" [faces="top,bottom,left,right,front,back"] [yaw="deg"]/&gt;
	///       &lt;cylinder base="x y z" radius="r" height="h" [top="r2"] [segments="n"]/&gt;
	///     &lt;/node&gt;                                      no material = never drawn (collision only)
	///     &lt;node name="pin1" pos="x y z"/&gt;               a node with no shape: a locator
	///     &lt;light name="sun" [color="r g b"]/&gt;          directional light, shining down
	///   &lt;/model&gt;
	///
	/// Shapes face outward (counter-clockwise seen from outside). twosided="true" on a node also
	/// writes every triangle with the opposite winding. Node pos/rot ("x y z w") are optional; a mesh
	/// node keeps its geometry in the vertex data, so pos is normally left out.
	/// </summary>
	public static class ModelSource
	{
		public static byte[] Build(string file)
		{
			XElement root = XElement.Load(file);
			PodWriter.Scene s = new PodWriter.Scene();
			foreach (XElement t in root.Elements("texture"))
			{
				s.Textures.Add((string)t.Attribute("name"));
			}
			foreach (XElement m in root.Elements("material"))
			{
				string tex = (string)m.Attribute("texture");
				s.Materials.Add(new PodWriter.Material { Name = (string)m.Attribute("name"), Texture = tex == null ? -1 : s.Textures.IndexOf(tex) });
			}
			foreach (XElement l in root.Elements("light"))
			{
				s.Lights.Add(new PodWriter.Light { Type = PodWriter.LightDirectional, Color = Floats(l, "color", 1, 1, 1) });
				s.Nodes.Add(new PodWriter.Node { Name = (string)l.Attribute("name"), Light = s.Lights.Count - 1, Position = Floats(l, "pos", 0, 20, 0) });
			}
			foreach (XElement n in root.Elements("node"))
			{
				PodWriter.Node node = new PodWriter.Node
				{
					Name = (string)n.Attribute("name"),
					Parent = (string)n.Attribute("parent"),
					Position = Floats(n, "pos", 0, 0, 0),
					Rotation = Floats(n, "rot", 0, 0, 0, 1),
				};
				if (n.Elements().Any())
				{
					Builder b = new Builder();
					foreach (XElement shape in n.Elements())
					{
						if (shape.Name == "box") b.Box(shape);
						else if (shape.Name == "cylinder") b.Cylinder(shape);
						else throw new FormatException(file + ": unknown shape " + shape.Name);
					}
					if ((bool?)n.Attribute("twosided") == true) b.BothSides();
					s.Meshes.Add(b.ToMesh());
					node.Mesh = s.Meshes.Count - 1;
					string mat = (string)n.Attribute("material");
					node.Material = mat == null ? -1 : s.Materials.FindIndex(m => m.Name == mat);
				}
				s.Nodes.Add(node);
			}
			return PodWriter.Write(s);
		}

		static float[] Floats(XElement e, string name, params float[] fallback)
		{
			string v = (string)e.Attribute(name);
			if (v == null) return fallback;
			return v.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
		}

		class Builder
		{
			List<float> m_pos = new List<float>(), m_nor = new List<float>(), m_uv = new List<float>();
			List<ushort> m_idx = new List<ushort>();

			int Vertex(float x, float y, float z, float nx, float ny, float nz, float u, float v)
			{
				m_pos.AddRange(new[] { x, y, z });
				m_nor.AddRange(new[] { nx, ny, nz });
				m_uv.AddRange(new[] { u, v });
				return m_pos.Count / 3 - 1;
			}

			// a quad from four corners given counter-clockwise as seen from the side it faces
			void Quad(float[] a, float[] b, float[] c, float[] d, float[] n)
			{
				int i0 = Vertex(a[0], a[1], a[2], n[0], n[1], n[2], 0, 1);
				int i1 = Vertex(b[0], b[1], b[2], n[0], n[1], n[2], 1, 1);
				int i2 = Vertex(c[0], c[1], c[2], n[0], n[1], n[2], 1, 0);
				int i3 = Vertex(d[0], d[1], d[2], n[0], n[1], n[2], 0, 0);
				m_idx.AddRange(new[] { (ushort)i0, (ushort)i1, (ushort)i2, (ushort)i0, (ushort)i2, (ushort)i3 });
			}

			public void Box(XElement e)
			{
				float[] lo = Floats(e, "min"), hi = Floats(e, "max");
				string faces = (string)e.Attribute("faces") ?? "top,bottom,left,right,front,back";
				double yaw = ((double?)e.Attribute("yaw") ?? 0) * Math.PI / 180;
				float cs = (float)Math.Cos(yaw), sn = (float)Math.Sin(yaw);
				// corners rotated about Y through the box's own vertical axis
				float cx = (lo[0] + hi[0]) / 2, cz = (lo[2] + hi[2]) / 2;
				Func<float, float, float, float[]> P = (x, y, z) => new[] { cx + (x - cx) * cs + (z - cz) * sn, y, cz - (x - cx) * sn + (z - cz) * cs };
				Func<float, float, float, float[]> N = (x, y, z) => new[] { x * cs + z * sn, y, -x * sn + z * cs };
				float x0 = lo[0], y0 = lo[1], z0 = lo[2], x1 = hi[0], y1 = hi[1], z1 = hi[2];
				if (faces.Contains("top")) Quad(P(x0, y1, z1), P(x1, y1, z1), P(x1, y1, z0), P(x0, y1, z0), N(0, 1, 0));
				if (faces.Contains("bottom")) Quad(P(x0, y0, z0), P(x1, y0, z0), P(x1, y0, z1), P(x0, y0, z1), N(0, -1, 0));
				if (faces.Contains("front")) Quad(P(x0, y0, z1), P(x1, y0, z1), P(x1, y1, z1), P(x0, y1, z1), N(0, 0, 1));
				if (faces.Contains("back")) Quad(P(x1, y0, z0), P(x0, y0, z0), P(x0, y1, z0), P(x1, y1, z0), N(0, 0, -1));
				if (faces.Contains("left")) Quad(P(x0, y0, z0), P(x0, y0, z1), P(x0, y1, z1), P(x0, y1, z0), N(-1, 0, 0));
				if (faces.Contains("right")) Quad(P(x1, y0, z1), P(x1, y0, z0), P(x1, y1, z0), P(x1, y1, z1), N(1, 0, 0));
			}

			public void Cylinder(XElement e)
			{
				float[] b = Floats(e, "base");
				float r = (float)e.Attribute("radius"), h = (float)e.Attribute("height");
				float rt = (float?)e.Attribute("top") ?? r;
				int n = (int?)e.Attribute("segments") ?? 12;
				int top = Vertex(b[0], b[1] + h, b[2], 0, 1, 0, 0.5f, 0.5f);
				int bottom = Vertex(b[0], b[1], b[2], 0, -1, 0, 0.5f, 0.5f);
				for (int i = 0; i < n; i++)
				{
					double a0 = 2 * Math.PI * i / n, a1 = 2 * Math.PI * (i + 1) / n;
					float c0 = (float)Math.Cos(a0), s0 = (float)Math.Sin(a0), c1 = (float)Math.Cos(a1), s1 = (float)Math.Sin(a1);
					// side: counter-clockwise seen from outside
					Quad(new[] { b[0] + r * c0, b[1], b[2] - r * s0 }, new[] { b[0] + r * c1, b[1], b[2] - r * s1 },
						new[] { b[0] + rt * c1, b[1] + h, b[2] - rt * s1 }, new[] { b[0] + rt * c0, b[1] + h, b[2] - rt * s0 },
						new[] { (c0 + c1) / 2, 0, -(s0 + s1) / 2 });
					int t0 = Vertex(b[0] + rt * c0, b[1] + h, b[2] - rt * s0, 0, 1, 0, 0.5f + c0 / 2, 0.5f + s0 / 2);
					int t1 = Vertex(b[0] + rt * c1, b[1] + h, b[2] - rt * s1, 0, 1, 0, 0.5f + c1 / 2, 0.5f + s1 / 2);
					m_idx.AddRange(new[] { (ushort)top, (ushort)t0, (ushort)t1 });
					int u0 = Vertex(b[0] + r * c0, b[1], b[2] - r * s0, 0, -1, 0, 0.5f + c0 / 2, 0.5f + s0 / 2);
					int u1 = Vertex(b[0] + r * c1, b[1], b[2] - r * s1, 0, -1, 0, 0.5f + c1 / 2, 0.5f + s1 / 2);
					m_idx.AddRange(new[] { (ushort)bottom, (ushort)u1, (ushort)u0 });
				}
			}

			public void BothSides()
			{
				int n = m_idx.Count;
				for (int i = 0; i < n; i += 3)
				{
					m_idx.AddRange(new[] { m_idx[i], m_idx[i + 2], m_idx[i + 1] });
				}
			}

			public PodWriter.Mesh ToMesh()
			{
				return new PodWriter.Mesh { Positions = m_pos.ToArray(), Normals = m_nor.ToArray(), UVs = m_uv.ToArray(), Indices = m_idx.ToArray() };
			}
		}
	}
}
