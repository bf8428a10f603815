using Microsoft.Xna.Framework.Graphics;

namespace Noodles.N3D {
  /// <summary>
  /// One unpacked POD vertex: position, normal, one UV set and a colour (white when the mesh has
  /// no vertex colours).
  /// </summary>
  public struct N3DVertex : IVertexType {
    public Microsoft.Xna.Framework.Vector3 sVertex;
    public Microsoft.Xna.Framework.Vector3 sNormal;
    public Microsoft.Xna.Framework.Vector2 sUV;
    public Microsoft.Xna.Framework.Color sColor;

    public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
      new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
      new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
      new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
      new VertexElement(32, VertexElementFormat.Color, VertexElementUsage.Color, 0));

    VertexDeclaration IVertexType.VertexDeclaration {
      get { return VertexDeclaration; }
    }
  }
}
