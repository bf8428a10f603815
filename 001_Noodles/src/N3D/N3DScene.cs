/*
 * Holds a loaded model's parts as plain data that PodReader fills: meshes with unpacked vertices
 * and triangle indices, nodes with animation arrays, cameras, lights, textures and materials.
 * Parts are linked by integer indices, and -1 marks a missing link, such as a material without a
 * diffuse texture. Materials start with blend settings that leave pixels unblended and with an
 * opacity of 1, and a file block overrides each of these only when present.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Noodles.N3D {
  /// <summary>
  /// Description of one block of vertex or index data. Only 16-bit triangle indices are kept as
  /// data; vertex elements are unpacked into N3DMesh.pInterleaved.
  /// </summary>
  public struct N3DData {
    public N3DDataType eType;               ///< Type of each component.
    public int n;                           ///< Number of components per element.
    public ushort[] pUShort;                ///< Index data, three per triangle.
  }

  /// <summary>
  /// Holds only the batch count; PodReader reads no other bone batch data.
  /// </summary>
  public struct N3DBoneBatches {
    public int nBatchCnt;                   ///< Number of bone batches.
  }

  public class N3DMesh {
    public int nNumVertex;                  ///< Number of vertices.
    public int nNumFaces;                   ///< Number of triangles.
    public N3DData sFaces;                  ///< Triangle list indices.
    public N3DData sVtxColors;              ///< Vertex colour layout; n is 0 when the mesh has none.
    public N3DBoneBatches sBoneBatches;
    public N3DVertex[] pInterleaved;        ///< Unpacked vertices.
    public VertexBuffer vertexBuffer;
    public IndexBuffer indexBuffer;
    public BoundingBox boundingBox;
    public BoundingSphere boundingSphere;
  }

  /// <summary>
  /// nIdx indexes pMesh, pLight or pCamera depending on where the node sits in pNode (mesh nodes,
  /// then light nodes, then camera nodes). Index tables hold float offsets into the key arrays.
  /// </summary>
  public class N3DNode {
    /// <summary>
    /// Stays -1 when the node block has no index entry.
    /// </summary>
    public int nIdx = -1;
    public string pszName;
    /// <summary>
    /// Material and parent stay -1 when the node block gives none.
    /// </summary>
    public int nIdxMaterial = -1;
    public int nIdxParent = -1;
    public int nAnimFlags;
    public float[] pfAnimPosition;          ///< 3 floats per frame.
    public float[] pfAnimRotation;          ///< Quaternion, 4 floats per frame.
    public float[] pfAnimScale;             ///< 7 floats per frame.
    public float[] AnimMatrixDataFloat;     ///< 16 floats per frame, or 6 per packed frame.
    public short[] AnimMatrixDataShort;     ///< 6 shorts per packed fixed-point frame.
    public int[] pnAnimPositionIdx;
    public int[] pnAnimRotationIdx;
    public int[] pnAnimScaleIdx;
    public int[] pnAnimMatrixIdx;
    public BoundingBox boundingBox;
    public BoundingSphere boundingSphere;
  }

  /// <summary>
  /// fFOV stays 0 when the camera block has no field of view entry.
  /// </summary>
  public class N3DCamera {
    public int nIdxTarget = -1;             ///< Node the camera looks at, or -1.
    public float fFOV;                      ///< Field of view in radians.
    public float[] pfAnimFOV;               ///< One field of view per frame, or null.
  }

  public class N3DModelLight {
    public Color pfColor;
    public N3DLightType eType;
    public float fConstantAttenuation;
    public float fLinearAttenuation;
    public float fQuadraticAttenuation;
    public float fFalloffAngle;
    public float fFalloffExponent;
  }

  public class N3DTexture {
    public string pszName;
  }

  public class N3DMaterial {
    public string pszName;
    public int nIdxTexDiffuse = -1;         ///< Index into pTexture, or -1.
    /// <summary>
    /// Opacity is 1 unless the file gives a value.
    /// </summary>
    public float fMatOpacity = 1.0f;
    public Color pfMatDiffuse;
    public Color pfMatSpecular;
    public float fMatShininess;
    public string pszEffectName;
    /// <summary>
    /// With source ONE, destination ZERO and operation ADD, the result is source times one plus
    /// destination times zero, so a material without blend blocks simply replaces what lies behind
    /// it.
    /// </summary>
    public N3DBlendFunc eBlendSrcRGB = N3DBlendFunc.N3DBlendFunc_ONE;
    public N3DBlendFunc eBlendSrcA = N3DBlendFunc.N3DBlendFunc_ONE;
    public N3DBlendFunc eBlendDstRGB = N3DBlendFunc.N3DBlendFunc_ZERO;
    public N3DBlendFunc eBlendDstA = N3DBlendFunc.N3DBlendFunc_ZERO;
    public N3DBlendOp eBlendOpRGB = N3DBlendOp.N3DBlendOp_ADD;
    public N3DBlendOp eBlendOpA = N3DBlendOp.N3DBlendOp_ADD;
    public Color pfBlendFactor;
    public int nFlags;
    public Effect pEffect;
    public N3DEffectType nEffectType;
    public BlendState pBlendState;
  }
}
