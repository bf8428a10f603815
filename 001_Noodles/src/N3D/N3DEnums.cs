using System;

namespace Noodles.N3D {
  /// <summary>
  /// Element types of POD vertex and index data. The numbers are the POD file's own, so a type read
  /// from a file can be cast directly.
  /// </summary>
  public enum N3DDataType {
    N3DDataFloat = 1,
    N3DDataInt = 2,
    N3DDataUnsignedShort = 3,
    N3DDataRGBA = 4,
    N3DDataARGB = 5,
    N3DDataD3DCOLOR = 6,
    N3DDataUBYTE4 = 7,
    N3DDataDEC3N = 8,
    N3DDataFixed16_16 = 9,
    N3DDataUnsignedByte = 10,
    N3DDataShort = 11,
    N3DDataShortNorm = 12,
    N3DDataByte = 13,
    N3DDataByteNorm = 14,
    N3DDataUnsignedByteNorm = 15,
    N3DDataUnsignedShortNorm = 16
  }

  /// <summary>
  /// Blend factors with the GL numbers a POD file stores.
  /// </summary>
  public enum N3DBlendFunc {
    N3DBlendFunc_ZERO = 0,
    N3DBlendFunc_ONE = 1,
    N3DBlendFunc_SRC_COLOR = 0x0300,
    N3DBlendFunc_ONE_MINUS_SRC_COLOR = 0x0301,
    N3DBlendFunc_SRC_ALPHA = 0x0302,
    N3DBlendFunc_ONE_MINUS_SRC_ALPHA = 0x0303,
    N3DBlendFunc_DST_ALPHA = 0x0304,
    N3DBlendFunc_ONE_MINUS_DST_ALPHA = 0x0305,
    N3DBlendFunc_DST_COLOR = 0x0306,
    N3DBlendFunc_ONE_MINUS_DST_COLOR = 0x0307,
    N3DBlendFunc_SRC_ALPHA_SATURATE = 0x0308,
    N3DBlendFunc_CONSTANT_COLOR = 0x8001,
    N3DBlendFunc_ONE_MINUS_CONSTANT_COLOR = 0x8002,
    N3DBlendFunc_CONSTANT_ALPHA = 0x8003,
    N3DBlendFunc_ONE_MINUS_CONSTANT_ALPHA = 0x8004
  }

  /// <summary>
  /// Blend equations with the GL numbers a POD file stores.
  /// </summary>
  public enum N3DBlendOp {
    N3DBlendOp_ADD = 0x8006,
    N3DBlendOp_MIN = 0x8007,
    N3DBlendOp_MAX = 0x8008,
    N3DBlendOp_SUBTRACT = 0x800A,
    N3DBlendOp_REVERSE_SUBTRACT = 0x800B
  }

  public enum N3DEffectType {
    Basic,
    DualTexture,
    EnvironmentMap,
    Skinned,
    AlphaTest
  }

  /// <summary>
  /// Bit set: the renderer tests each flag separately.
  /// </summary>
  [Flags]
  public enum N3DDrawMode {
    Mesh = 1,
    MeshWireFrame = 2,
    MeshBoundingbox = 4,
    NodeBoundingbox = 8
  }

  public enum N3DCullingMode {
    Front,
    Back,
    FrontBack
  }

  public enum N3DState {
  }

  /// <summary>
  /// POD front faces are counter-clockwise, so CCW is the file's own winding, the same as FRONT.
  /// Every other value reverses each triangle.
  /// </summary>
  public enum N3DModelFace {
    FRONT,
    CCW = FRONT,
    Outside,
    Both
  }

  /// <summary>
  /// Light types with the numbers a POD file stores.
  /// </summary>
  public enum N3DLightType {
    Point = 0,
    Directional = 1,
    Spot = 2
  }

  public static class N3DMaterialFlags {
    public const int N3DMaterialEnableBlending = 0x01;
  }

  /// <summary>
  /// Node animation flags. The first four are the POD file's; the Baba ones mark the packed matrix
  /// frames of AnimMatrixDataFloat and AnimMatrixDataShort.
  /// </summary>
  public static class N3DAnimationData {
    public const int N3DHasPositionAni = 0x01;
    public const int N3DHasRotationAni = 0x02;
    public const int N3DHasScaleAni = 0x04;
    public const int N3DHasMatrixAni = 0x08;
    public const int N3DHasBabaMatrixAni = 0x10;
    public const int N3DHasBabaMatrixAniFixed = 0x20;
  }
}
