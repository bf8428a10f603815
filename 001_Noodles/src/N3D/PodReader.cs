/*
 * Loads the whole stream into a byte array and walks its blocks with a single position that each
 * reader advances through its ref argument. ReadScenePODFromStream checks the version and hands
 * the scene block to ReadScene, which sizes the model's arrays from the count blocks and gives
 * each object block to its own reader. Each reader loops over child blocks until it reaches its
 * own end tag, and skips unknown children by their length. Mesh data blocks are collected into
 * PodData and unpacked per vertex only when the mesh ends, so the interleaved buffer may come
 * before or after the data descriptions. Finally, positions are rescaled to the global model units
 * and the model's InitImpl runs.
 */
using System;
using System.Text;

using Stream = Noodles.IO.Stream;

namespace Noodles.N3D {
  /// <summary>
  /// Reads a PowerVR POD scene ("AB.POD.2.0"): a sequence of blocks, each a uint32 id and a uint32
  /// length, all little-endian. A block that holds other blocks has length 0 and closes with its id
  /// plus 0x80000000. Unknown blocks are skipped. Faces must be triangle lists of 16-bit indices.
  /// </summary>
  public static class PodReader {
    /// <summary>
    /// ORed into a container's id to form the id of the block that closes it; for example, the
    /// scene, 1001, closes with 0x800003E9.
    /// </summary>
    private const uint EndTag = 0x80000000;

    // ==== Block ids
    private const uint Version = 1000, Scene = 1001;
    private const uint ColourBackground = 2000, ColourAmbient = 2001, NumCamera = 2002, NumLight = 2003, NumMesh = 2004,
      NumNode = 2005, NumMeshNode = 2006, NumTexture = 2007, NumMaterial = 2008, NumFrame = 2009, CameraBlock = 2010,
      LightBlock = 2011, MeshBlock = 2012, NodeBlock = 2013, TextureBlock = 2014, MaterialBlock = 2015, Flags = 2016,
      Units = 2019;
    private const uint MatName = 3000, MatIdxTexDiffuse = 3001, MatOpacity = 3002, MatDiffuse = 3004, MatSpecular = 3005,
      MatShininess = 3006, MatEffectName = 3008, MatBlendSrcRGB = 3018, MatBlendSrcA = 3019, MatBlendDstRGB = 3020,
      MatBlendDstA = 3021, MatBlendOpRGB = 3022, MatBlendOpA = 3023, MatBlendFactor = 3025, MatFlags = 3026;
    private const uint TexName = 4000;
    private const uint NodeIdx = 5000, NodeName = 5001, NodeIdxMat = 5002, NodeIdxParent = 5003, NodeAnimPos = 5007,
      NodeAnimRot = 5008, NodeAnimScale = 5009, NodeAnimMatrix = 5011, NodeAnimFlags = 5012, NodeAnimPosIdx = 5013,
      NodeAnimRotIdx = 5014, NodeAnimScaleIdx = 5015, NodeAnimMatrixIdx = 5016;
    private const uint MeshNumVtx = 6000, MeshNumFaces = 6001, MeshFaces = 6003, MeshVtx = 6006, MeshNor = 6007,
      MeshUVW = 6010, MeshVtxColours = 6011, MeshInterleaved = 6014, MeshNumBoneBatches = 6019;
    private const uint LightColour = 7001, LightType = 7002, LightConstantAttenuation = 7003,
      LightLinearAttenuation = 7004, LightQuadraticAttenuation = 7005, LightFalloffAngle = 7006, LightFalloffExponent = 7007;
    private const uint CamIdxTgt = 8000, CamFOV = 8001, CamAnimFOV = 8004;
    /// <summary>
    /// Children of every vertex or face data block, read by ReadData.
    /// </summary>
    private const uint DataType = 9000, DataN = 9001, DataStride = 9002, DataData = 9003;

    /// <summary>
    /// One vertex data block. When the mesh is interleaved, data holds the 4-byte offset of the
    /// element inside each interleaved vertex instead of the values.
    /// </summary>
    private class PodData {
      public N3DDataType eType;
      public int n;
      /// <summary>
      /// Bytes from one vertex's value to the next, in data or in the interleaved buffer.
      /// </summary>
      public int nStride;
      public byte[] data;
    }

    /// <summary>
    /// Fills model from the stream and runs InitImpl. Returns false when the stream is not a
    /// version 2.0 POD or the object counts disagree with the blocks found. The one caller passes
    /// false for the last argument, and nothing reads it.
    /// </summary>
    public static bool ReadScenePODFromStream(N3DModel model, Stream stream, bool unused) {
      // The buffer is sized from Length(); if the stream delivers fewer bytes, got stays smaller
      // and parsing stops there.
      byte[] file = new byte[stream.Length()];
      int got = 0, r;
      // Read may return fewer bytes than asked, so it repeats until the buffer is full or nothing
      // more comes.
      while (got < file.Length && (r = stream.Read(file, got, file.Length - got)) > 0)
        got += r;

      int pos = 0;
      bool scene = false;
      // Each pass needs a whole 8-byte header; one to seven trailing bytes are ignored.
      while (pos + 8 <= got) {
        uint id = BitConverter.ToUInt32(file, pos);
        int len = BitConverter.ToInt32(file, pos + 4);
        pos += 8;
        // A wrong version string fails the load, but a file with no version block is still
        // accepted.
        if (id == Version) {
          if (ReadString(file, pos, len) != "AB.POD.2.0")
            return false;
          pos += len;
        } else if (id == Scene) {
          // ReadScene moves pos past the scene's end tag itself, so no length is added here.
          if (!ReadScene(model, file, ref pos))
            return false;
          scene = true;
        } else {
          pos += len;
        }
      }
      // A stream with no scene block fails even if its version matched.
      if (!scene)
        return false;

      // InitImpl runs only after every block has been read and checked.
      model.InitImpl();
      return true;
    }

    private static bool ReadScene(N3DModel model, byte[] file, ref int pos) {
      // How many object blocks of each kind have been read; these are compared with the declared
      // counts at the end.
      int iCamera = 0, iLight = 0, iMesh = 0, iNode = 0, iTexture = 0, iMaterial = 0;
      // Without a Units block the file counts as 1 unit, so only the global units decide the
      // scale.
      float fUnits = 1.0f;
      uint id;
      int len;
      // The loop ends at the scene's end tag or when the buffer runs out; running out is not
      // itself a failure.
      while (NextBlock(file, ref pos, out id, out len) && id != (Scene | EndTag)) {
        switch (id) {
        case ColourBackground: model.pfColorBackground = ReadColor(file, pos); break;
        case ColourAmbient: model.pfColorAmbient = ReadColor(file, pos); break;
        // Each count block also allocates its array, which the object cases below index and check
        // against, so counts must precede the objects they count.
        case NumCamera: model.nNumCamera = ReadInt(file, pos); model.pCamera = new N3DCamera[model.nNumCamera]; break;
        case NumLight: model.nNumLight = ReadInt(file, pos); model.pLight = new N3DModelLight[model.nNumLight]; break;
        case NumMesh: model.nNumMesh = ReadInt(file, pos); model.pMesh = new N3DMesh[model.nNumMesh]; break;
        case NumNode: model.nNumNode = ReadInt(file, pos); model.pNode = new N3DNode[model.nNumNode]; break;
        case NumMeshNode: model.nNumMeshNode = ReadInt(file, pos); break;
        case NumTexture: model.nNumTexture = ReadInt(file, pos); model.pTexture = new N3DTexture[model.nNumTexture]; break;
        case NumMaterial: model.nNumMaterial = ReadInt(file, pos); model.pMaterial = new N3DMaterial[model.nNumMaterial]; break;
        case NumFrame: model.nNumFrame = ReadInt(file, pos); break;
        case Flags: model.nFlags = ReadInt(file, pos); break;
        case Units: fUnits = BitConverter.ToSingle(file, pos); break;
        // Object readers consume their children through their own end tag, so continue skips the
        // length step; a block beyond its declared count fails the load.
        case CameraBlock: if (iCamera >= model.nNumCamera) return false; model.pCamera[iCamera++] = ReadCamera(file, ref pos); continue;
        case LightBlock: if (iLight >= model.nNumLight) return false; model.pLight[iLight++] = ReadLight(file, ref pos); continue;
        case MeshBlock: if (iMesh >= model.nNumMesh) return false; model.pMesh[iMesh++] = ReadMesh(file, ref pos); continue;
        case NodeBlock: if (iNode >= model.nNumNode) return false; model.pNode[iNode++] = ReadNode(file, ref pos); continue;
        case TextureBlock: if (iTexture >= model.nNumTexture) return false; model.pTexture[iTexture++] = ReadTexture(file, ref pos); continue;
        case MaterialBlock: if (iMaterial >= model.nNumMaterial) return false; model.pMaterial[iMaterial++] = ReadMaterial(file, ref pos); continue;
        }
        // Leaf blocks, known or not, are passed over by their length.
        pos += len;
      }
      // Fewer object blocks than declared also fail, so after success no array slot is left null.
      if (iCamera != model.nNumCamera || iLight != model.nNumLight || iMesh != model.nNumMesh || iNode != model.nNumNode ||
          iTexture != model.nNumTexture || iMaterial != model.nNumMaterial)
        return false;

      // Positions come out in world units: file units over the global model units.
      float scale = fUnits / N3DPODModelUnits.m_units;
      // Example: file units of 0.01 with global units of 1 give a scale of 0.01, so a vertex at
      // (100, 0, 0) moves to (1, 0, 0); normals, UVs, rotations and scales are left as read.
      if (scale != 1.0f) {
        for (int i = 0; i < model.nNumMesh; ++i)
          for (int j = 0; j < model.pMesh[i].nNumVertex; ++j)
            model.pMesh[i].pInterleaved[j].sVertex *= scale;
        for (int i = 0; i < model.nNumNode; ++i) {
          N3DNode node = model.pNode[i];
          if (node.pfAnimPosition != null)
            for (int j = 0; j < node.pfAnimPosition.Length; ++j)
              node.pfAnimPosition[j] *= scale;
          if (node.AnimMatrixDataFloat != null)
            for (int j = 12; j < node.AnimMatrixDataFloat.Length; j += 16) {
              node.AnimMatrixDataFloat[j] *= scale;
              node.AnimMatrixDataFloat[j + 1] *= scale;
              node.AnimMatrixDataFloat[j + 2] *= scale;
            }
        }
      }
      return true;
    }

    private static N3DCamera ReadCamera(byte[] file, ref int pos) {
      N3DCamera camera = new N3DCamera();
      uint id;
      int len;
      // Same pattern as every object reader: read children until this block's end tag and pass
      // over unknown ones by their length.
      while (NextBlock(file, ref pos, out id, out len) && id != (CameraBlock | EndTag)) {
        switch (id) {
        case CamIdxTgt: camera.nIdxTarget = ReadInt(file, pos); break;
        case CamFOV: camera.fFOV = BitConverter.ToSingle(file, pos); break;
        // One field of view per frame: a block of 40 bytes gives 10 values.
        case CamAnimFOV: camera.pfAnimFOV = ReadFloats(file, pos, len); break;
        }
        pos += len;
      }
      return camera;
    }

    private static N3DModelLight ReadLight(byte[] file, ref int pos) {
      N3DModelLight light = new N3DModelLight();
      uint id;
      int len;
      while (NextBlock(file, ref pos, out id, out len) && id != (LightBlock | EndTag)) {
        switch (id) {
        case LightColour: light.pfColor = ReadColor(file, pos); break;
        // The stored integer is cast straight to the enum with no range check.
        case LightType: light.eType = (N3DLightType)ReadInt(file, pos); break;
        case LightConstantAttenuation: light.fConstantAttenuation = BitConverter.ToSingle(file, pos); break;
        case LightLinearAttenuation: light.fLinearAttenuation = BitConverter.ToSingle(file, pos); break;
        case LightQuadraticAttenuation: light.fQuadraticAttenuation = BitConverter.ToSingle(file, pos); break;
        case LightFalloffAngle: light.fFalloffAngle = BitConverter.ToSingle(file, pos); break;
        case LightFalloffExponent: light.fFalloffExponent = BitConverter.ToSingle(file, pos); break;
        }
        pos += len;
      }
      return light;
    }

    private static N3DTexture ReadTexture(byte[] file, ref int pos) {
      N3DTexture texture = new N3DTexture();
      uint id;
      int len;
      while (NextBlock(file, ref pos, out id, out len) && id != (TextureBlock | EndTag)) {
        // Only the name child is kept; all others are passed over.
        if (id == TexName)
          texture.pszName = ReadString(file, pos, len);
        pos += len;
      }
      return texture;
    }

    private static N3DMaterial ReadMaterial(byte[] file, ref int pos) {
      N3DMaterial material = new N3DMaterial();
      uint id;
      int len;
      while (NextBlock(file, ref pos, out id, out len) && id != (MaterialBlock | EndTag)) {
        switch (id) {
        case MatName: material.pszName = ReadString(file, pos, len); break;
        // The texture index is stored as read and is not checked against pTexture here.
        case MatIdxTexDiffuse: material.nIdxTexDiffuse = ReadInt(file, pos); break;
        case MatOpacity: material.fMatOpacity = BitConverter.ToSingle(file, pos); break;
        case MatDiffuse: material.pfMatDiffuse = ReadColor(file, pos); break;
        case MatSpecular: material.pfMatSpecular = ReadColor(file, pos); break;
        case MatShininess: material.fMatShininess = BitConverter.ToSingle(file, pos); break;
        case MatEffectName: material.pszEffectName = ReadString(file, pos, len); break;
        case MatBlendSrcRGB: material.eBlendSrcRGB = (N3DBlendFunc)ReadInt(file, pos); break;
        case MatBlendSrcA: material.eBlendSrcA = (N3DBlendFunc)ReadInt(file, pos); break;
        case MatBlendDstRGB: material.eBlendDstRGB = (N3DBlendFunc)ReadInt(file, pos); break;
        case MatBlendDstA: material.eBlendDstA = (N3DBlendFunc)ReadInt(file, pos); break;
        case MatBlendOpRGB: material.eBlendOpRGB = (N3DBlendOp)ReadInt(file, pos); break;
        case MatBlendOpA: material.eBlendOpA = (N3DBlendOp)ReadInt(file, pos); break;
        // The blend factor takes four floats, alpha included, whereas ReadColor takes three.
        case MatBlendFactor: material.pfBlendFactor = new Color(BitConverter.ToSingle(file, pos), BitConverter.ToSingle(file, pos + 4), BitConverter.ToSingle(file, pos + 8), BitConverter.ToSingle(file, pos + 12)); break;
        case MatFlags: material.nFlags = ReadInt(file, pos); break;
        }
        pos += len;
      }
      return material;
    }

    private static N3DNode ReadNode(byte[] file, ref int pos) {
      N3DNode node = new N3DNode();
      uint id;
      int len;
      while (NextBlock(file, ref pos, out id, out len) && id != (NodeBlock | EndTag)) {
        switch (id) {
        case NodeIdx: node.nIdx = ReadInt(file, pos); break;
        case NodeName: node.pszName = ReadString(file, pos, len); break;
        case NodeIdxMat: node.nIdxMaterial = ReadInt(file, pos); break;
        case NodeIdxParent: node.nIdxParent = ReadInt(file, pos); break;
        case NodeAnimFlags: node.nAnimFlags = ReadInt(file, pos); break;
        // Animation arrays take as many entries as the block length allows: 3 frames of positions
        // are 36 bytes and give 9 floats.
        case NodeAnimPos: node.pfAnimPosition = ReadFloats(file, pos, len); break;
        case NodeAnimRot: node.pfAnimRotation = ReadFloats(file, pos, len); break;
        case NodeAnimScale: node.pfAnimScale = ReadFloats(file, pos, len); break;
        case NodeAnimMatrix: node.AnimMatrixDataFloat = ReadFloats(file, pos, len); break;
        // Index tables are read as 32-bit integers, len / 4 of them.
        case NodeAnimPosIdx: node.pnAnimPositionIdx = ReadInts(file, pos, len); break;
        case NodeAnimRotIdx: node.pnAnimRotationIdx = ReadInts(file, pos, len); break;
        case NodeAnimScaleIdx: node.pnAnimScaleIdx = ReadInts(file, pos, len); break;
        case NodeAnimMatrixIdx: node.pnAnimMatrixIdx = ReadInts(file, pos, len); break;
        }
        pos += len;
      }
      return node;
    }

    /// <summary>
    /// Unpacks positions, normals, the first UV set and colours into N3DVertex, from the
    /// interleaved block or from separate data blocks.
    /// </summary>
    private static N3DMesh ReadMesh(byte[] file, ref int pos) {
      N3DMesh mesh = new N3DMesh();
      PodData vertex = null, normal = null, uv = null, colour = null, faces = null;
      byte[] interleaved = null;
      uint id;
      int len;
      while (NextBlock(file, ref pos, out id, out len) && id != (MeshBlock | EndTag)) {
        switch (id) {
        case MeshNumVtx: mesh.nNumVertex = ReadInt(file, pos); break;
        case MeshNumFaces: mesh.nNumFaces = ReadInt(file, pos); break;
        case MeshNumBoneBatches: mesh.sBoneBatches.nBatchCnt = ReadInt(file, pos); break;
        // The interleaved bytes are copied raw; each data block's offset into them is applied
        // later, in Component and VertexColour.
        case MeshInterleaved: interleaved = new byte[len]; Array.Copy(file, pos, interleaved, 0, len); break;
        // Data blocks are containers too: ReadData consumes them through their own end tag, so
        // continue skips the length step.
        case MeshFaces: faces = ReadData(file, ref pos, id); continue;
        case MeshVtx: vertex = ReadData(file, ref pos, id); continue;
        case MeshNor: normal = ReadData(file, ref pos, id); continue;
        // Only the first UV set is kept; later sets are still read so that pos passes their end
        // tag.
        case MeshUVW: if (uv == null) uv = ReadData(file, ref pos, id); else ReadData(file, ref pos, id); continue;
        case MeshVtxColours: colour = ReadData(file, ref pos, id); continue;
        }
        pos += len;
      }

      // Every vertex starts white, so a mesh with no colour block ends up with white vertices.
      mesh.pInterleaved = new N3DVertex[mesh.nNumVertex];
      for (int i = 0; i < mesh.nNumVertex; ++i) {
        mesh.pInterleaved[i].sColor = Microsoft.Xna.Framework.Color.White;
        if (vertex != null)
          mesh.pInterleaved[i].sVertex = new Microsoft.Xna.Framework.Vector3(Component(vertex, interleaved, i, 0), Component(vertex, interleaved, i, 1), Component(vertex, interleaved, i, 2));
        if (normal != null)
          mesh.pInterleaved[i].sNormal = new Microsoft.Xna.Framework.Vector3(Component(normal, interleaved, i, 0), Component(normal, interleaved, i, 1), Component(normal, interleaved, i, 2));
        if (uv != null)
          mesh.pInterleaved[i].sUV = new Microsoft.Xna.Framework.Vector2(Component(uv, interleaved, i, 0), Component(uv, interleaved, i, 1));
        if (colour != null)
          mesh.pInterleaved[i].sColor = VertexColour(colour, interleaved, i);
      }
      // Without a colour block sVtxColors keeps n at 0, which marks the mesh as having no colours.
      if (colour != null) {
        mesh.sVtxColors.eType = colour.eType;
        mesh.sVtxColors.n = colour.n;
      }

      // The index array has three entries per face even when no faces block exists, in which case
      // all indices stay 0.
      mesh.sFaces.pUShort = new ushort[mesh.nNumFaces * 3];
      if (faces != null) {
        mesh.sFaces.eType = faces.eType;
        mesh.sFaces.n = faces.n;
        for (int i = 0; i < mesh.sFaces.pUShort.Length; ++i)
          mesh.sFaces.pUShort[i] = BitConverter.ToUInt16(faces.data, i * 2);
      }
      return mesh;
    }

    private static PodData ReadData(byte[] file, ref int pos, uint blockId) {
      PodData d = new PodData();
      uint id;
      int len;
      // blockId tells the loop which end tag closes this particular data block, since each one
      // closes with its own id ORed with EndTag.
      while (NextBlock(file, ref pos, out id, out len) && id != (blockId | EndTag)) {
        switch (id) {
        case DataType: d.eType = (N3DDataType)ReadInt(file, pos); break;
        case DataN: d.n = ReadInt(file, pos); break;
        case DataStride: d.nStride = ReadInt(file, pos); break;
        case DataData: d.data = new byte[len]; Array.Copy(file, pos, d.data, 0, len); break;
        }
        pos += len;
      }
      return d;
    }

    /// <summary>
    /// Component k of vertex i as a float. Normalised types map to -1..1 or 0..1.
    /// </summary>
    private static float Component(PodData d, byte[] interleaved, int i, int k) {
      byte[] src = d.data;
      // Example for float data with a 32-byte stride: component 1 of vertex 2 starts at 2 * 32 + 1
      // * 4 = 68, and if the interleaved offset is 12 the read is at 80.
      int p = i * d.nStride + k * N3DModel.ModelDataTypeSize(d.eType);
      if (interleaved != null) {
        src = interleaved;
        // For an interleaved mesh, d.data holds only the element's byte offset within a vertex,
        // and that offset is added to every read.
        p += BitConverter.ToInt32(d.data, 0);
      }
      switch (d.eType) {
      case N3DDataType.N3DDataFloat: return BitConverter.ToSingle(src, p);
      case N3DDataType.N3DDataInt: return BitConverter.ToInt32(src, p);
      // 16.16 fixed point: 0x00018000 is 98304, and 98304 / 65536 gives 1.5.
      case N3DDataType.N3DDataFixed16_16: return BitConverter.ToInt32(src, p) / 65536.0f;
      case N3DDataType.N3DDataShort: return BitConverter.ToInt16(src, p);
      // Signed normalised: 32767 maps to 1.0 and -32767 to -1.0.
      case N3DDataType.N3DDataShortNorm: return BitConverter.ToInt16(src, p) / 32767.0f;
      case N3DDataType.N3DDataUnsignedShort: return BitConverter.ToUInt16(src, p);
      case N3DDataType.N3DDataUnsignedShortNorm: return BitConverter.ToUInt16(src, p) / 65535.0f;
      case N3DDataType.N3DDataByte: return (sbyte)src[p];
      case N3DDataType.N3DDataByteNorm: return (sbyte)src[p] / 127.0f;
      case N3DDataType.N3DDataUnsignedByte: return src[p];
      // Unsigned normalised: 255 maps to 1.0 and 0 to 0.0.
      case N3DDataType.N3DDataUnsignedByteNorm: return src[p] / 255.0f;
      }
      // Any type not listed above, such as N3DDataRGBA, yields 0.
      return 0.0f;
    }

    /// <summary>
    /// RGBA is stored as the bytes r, g, b, a; ARGB and D3DCOLOR as the 32-bit value 0xAARRGGBB.
    /// Float colours are four components.
    /// </summary>
    private static Microsoft.Xna.Framework.Color VertexColour(PodData d, byte[] interleaved, int i) {
      // Float colours take an alpha of 1.0 when the block has only three components.
      if (d.eType == N3DDataType.N3DDataFloat)
        return new Microsoft.Xna.Framework.Color(Component(d, interleaved, i, 0), Component(d, interleaved, i, 1), Component(d, interleaved, i, 2), d.n > 3 ? Component(d, interleaved, i, 3) : 1.0f);
      byte[] src = d.data;
      int p = i * d.nStride;
      if (interleaved != null) {
        src = interleaved;
        p += BitConverter.ToInt32(d.data, 0);
      }
      if (d.eType == N3DDataType.N3DDataRGBA)
        return new Microsoft.Xna.Framework.Color(src[p], src[p + 1], src[p + 2], src[p + 3]);
      // Every other type is treated as 0xAARRGGBB in little-endian order: bytes 10 20 30 40 give
      // red 30, green 20, blue 10 and alpha 40.
      return new Microsoft.Xna.Framework.Color(src[p + 2], src[p + 1], src[p], src[p + 3]);
    }

    // ==== Primitive reads

    private static bool NextBlock(byte[] file, ref int pos, out uint id, out int len) {
      id = 0;
      len = 0;
      // Fewer than 8 bytes left returns false, which ends every reader's loop instead of reading
      // past the buffer.
      if (pos + 8 > file.Length)
        return false;
      id = BitConverter.ToUInt32(file, pos);
      len = BitConverter.ToInt32(file, pos + 4);
      pos += 8;
      return true;
    }

    private static int ReadInt(byte[] file, int pos) {
      return BitConverter.ToInt32(file, pos);
    }

    private static Color ReadColor(byte[] file, int pos) {
      return new Color(BitConverter.ToSingle(file, pos), BitConverter.ToSingle(file, pos + 4), BitConverter.ToSingle(file, pos + 8));
    }

    private static float[] ReadFloats(byte[] file, int pos, int len) {
      // The length is divided down, so 1 to 3 trailing bytes are dropped.
      float[] values = new float[len / 4];
      for (int i = 0; i < values.Length; ++i)
        values[i] = BitConverter.ToSingle(file, pos + i * 4);
      return values;
    }

    private static int[] ReadInts(byte[] file, int pos, int len) {
      int[] values = new int[len / 4];
      for (int i = 0; i < values.Length; ++i)
        values[i] = BitConverter.ToInt32(file, pos + i * 4);
      return values;
    }

    /// <summary>
    /// A zero-terminated ASCII string.
    /// </summary>
    private static string ReadString(byte[] file, int pos, int len) {
      // The string stops at the first zero byte inside the block, or covers all len bytes if there
      // is none; for example, an 11-byte block holding ten characters and a zero gives those ten.
      int end = Array.IndexOf(file, (byte)0, pos, len);
      return Encoding.ASCII.GetString(file, pos, (end < 0 ? pos + len : end) - pos);
    }
  }
}
