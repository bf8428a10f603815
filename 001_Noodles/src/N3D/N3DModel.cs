/*
 * Loads an N3D scene into arrays of meshes, nodes, lights, cameras, textures and materials, then
 * builds XNA vertex and index buffers, textures and effects from them and answers per-node
 * transform queries. Create and ReadPODFile fill the arrays through PodReader, then compute bounds
 * and load buffers, textures and effects in that order. InitImpl must run afterwards, because it
 * allocates the per-node matrix caches that GetWorldMatrix reads. Animation state is shared by the
 * whole model: SetFrame splits a float frame into nFrame and fBlend, and every keyframe sampler
 * reads those two fields, following parent links to build world matrices. Name lookups, material
 * colour setters and vertex/index extraction with duplicate merging are built on the same arrays.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Noodles.Game;
using FileStream = Noodles.IO.FileStream;
using Stream = Noodles.IO.Stream;
using Texture2D = Noodles.Rendering.Texture2D;

namespace Noodles.N3D {
  /// <summary>
  /// Each array is paired with an nNum count field, and the loops use the count rather than the
  /// array's Length, so the two must agree or the loops read past the end or skip entries.
  /// </summary>
  public class N3DModel {
    public Color                   pfColorBackground;        ///< Background color. (N3D does not use an alpha value)
    public Color                   pfColorAmbient;          ///< Color of the global scene  (N3D does not use an alpha value)
    public int                     nNumCamera;               ///< Number of cameras to be found in @ref pCamera.
    public N3DCamera[]             pCamera;                  ///< An array of cameras, to be animated and accessed by @ref pNode. 
    public int                     nNumLight;                ///< Number of lights to be found in @ref pLight.
    public N3DModelLight[]         pLight;                   ///< An array of lights, to be animated and accessed by @ref pNode.
    public int                     nNumMesh;                 ///< Number of meshes to be found in @ref pMesh.
    public N3DMesh[]               pMesh;                    ///< An array of meshes, to be animated and accessed by @ref pNode.
    public int                     nNumNode;                 ///< Number of nodes to be found in @ref pNode. Corresponds to the total number of objects in the scene.
    /// <summary>
    /// The order of nodes inside pNode matters: mesh nodes come first, then light nodes, then
    /// camera nodes. GetLight and GetCamera compute node indices from nNumMeshNode and nNumLight
    /// because of this layout.
    /// </summary>
    public int                     nNumMeshNode;             ///< Number of nodes to be found in @ref pNode. These nodes come first in @ref pNode.
    public N3DNode[]               pNode;                    ///< An array of nodes, to be animated.
    public int                     nNumTexture;              ///< Number of textures to be found in @ref pTexture.
    public N3DTexture[]            pTexture;                 ///< An array of textures for all meshes in the scene.
    public int                     nNumMaterial;             ///< Number of Materials in the Model.
    public N3DMaterial[]           pMaterial;                ///< An array of materials to be used by the model.
    public int                     nNumFrame;                ///< Number of frames in the scene.
    public int                     nFlags;                   ///< Flags which were used when the scene was saved.
    /// <summary>
    /// fFrame, fBlend and nFrame are set together, either by SetFrame or by InitImpl, so the
    /// keyframe samplers see consistent values.
    /// </summary>
    public float                   fFrame;                   ///< Animation position. 
    public float                   fBlend;                   ///< Blend value between the @ref nFrame and @ref nFrame+1.
    public int                     nFrame;                   ///< Frame value between 0 and the value kept in @ref nNumFrame.

    /// <summary>
    /// Holds the frame at which each pWmCache entry was computed. GetWorldMatrix compares it with
    /// fFrame to decide whether the cached matrix can be reused.
    /// </summary>
    public float[]                 pfCache;                   ///< Array of cached values of GetWorldMatrix.
    public Matrix[]                pWmCache;                  ///< An array of cached values of GetWorldMatrix.
    /// <summary>
    /// InitImpl allocates this array and FlushCache fills it. SetWorldMatrix overwrites single
    /// entries, and GetWorldMatrix returns these entries whenever fFrame is exactly 0.
    /// </summary>
    public Matrix[]                pWmZeroCache;              ///< An array of values of GetWorldMatrix for the zero frame.

    // Texture2D objects
    public Texture2D[] pTextureArray;                         ///< Array of Noodles Texture2D pointers for each texture

    // Bind Point for Bounding Box
    public BoundingBox boundingBox;
    public BoundingSphere boundingSphere;

    // Adding Diffuse Color
    public Color pDiffuseColor;
    
    /// <summary>
    /// Set by ReadPODFile to the directory part of the file name. LoadTextures prefixes every
    /// texture name with it, so it must be set before textures load.
    /// </summary>
    private string          pModelPath;
    /// <summary>
    /// There is only one instance per model. LoadEffects replaces it for every DualTexture
    /// material, and SetEffect replaces it too.
    /// </summary>
    internal DualTextureEffect  dualTextureEffect;

    public N3DModel() {
    }

    ~N3DModel() {
    }

    #region MODEL INIT - Load POD Files
    /// <summary>
    /// Builds one GPU vertex buffer and one index buffer per mesh from the CPU-side data the POD
    /// reader filled in. It needs a live GraphicsDevice from XnaGame.Instance.
    /// </summary>
    public Boolean LoadBuffers() {
      GraphicsDevice graphicsDevice = XnaGame.Instance.GraphicsDevice;

      for (int i=0; i<nNumMesh; ++i) {
        // The buffer is sized by nNumVertex, so pInterleaved must hold at least that many
        // N3DVertex entries for SetData to fill it.
        pMesh[i].vertexBuffer = new VertexBuffer(graphicsDevice, typeof(N3DVertex), pMesh[i].nNumVertex, BufferUsage.WriteOnly);
        pMesh[i].vertexBuffer.SetData<N3DVertex>(pMesh[i].pInterleaved);

        // Indices are 16-bit with three per face, so a mesh of 100 faces gets 300 UInt16 entries.
        // Vertex indices above 65535 cannot be expressed.
        pMesh[i].indexBuffer = new IndexBuffer(graphicsDevice, IndexElementSize.SixteenBits, pMesh[i].nNumFaces * 3, BufferUsage.WriteOnly);
        pMesh[i].indexBuffer.SetData<UInt16>(pMesh[i].sFaces.pUShort);
      }

      // The return value is true unconditionally. Any failure shows up as an exception from the
      // XNA constructors or from SetData.
      return true;
    }

    /// <summary>
    /// Disposes the buffers that LoadBuffers created. The mesh fields still hold references to the
    /// disposed objects afterwards.
    /// </summary>
    public void UnloadBuffers() {
      for (int i=0; i<nNumMesh; ++i) {
        pMesh[i].vertexBuffer.Dispose();
        pMesh[i].indexBuffer.Dispose();
      }
    }
    
    public Boolean LoadTextures() {
      pTextureArray = new Texture2D[nNumTexture];

      for (int i=0; i<nNumTexture; ++i) {
        // Cuts the folder and the extension off the stored name and writes the result back, so
        // "maps/wood.png" becomes "wood". GetTexture and ReplaceTexture later match against this
        // shortened form.
        pTexture[i].pszName = Path.GetFileNameWithoutExtension(pTexture[i].pszName);
        String path = pModelPath + @"\\" + pTexture[i].pszName;
        // The result goes into pTextureArray at the same index, so pTextureArray[i] always belongs
        // to pTexture[i].
        pTextureArray[i] = Texture2D.CreateCachedTexture(path);
      }

      return true;
    }
    
    public void UnloadTextures() {
    }
    
    /// <summary>
    /// Converts a GL-style blend factor into XNA's Blend value. Any value not listed falls through
    /// to Blend.Zero.
    /// </summary>
    private Blend GL2XNABlendFunc(N3DBlendFunc bf) {
      Blend bm = Blend.Zero;
      switch(bf) {
      case N3DBlendFunc.N3DBlendFunc_ZERO:
        bm = Blend.Zero;
        break;
      case N3DBlendFunc.N3DBlendFunc_ONE:
        bm = Blend.One;
        break;
      case N3DBlendFunc.N3DBlendFunc_SRC_COLOR:
        bm = Blend.SourceColor;
        break;
      case N3DBlendFunc.N3DBlendFunc_ONE_MINUS_SRC_COLOR:
        bm = Blend.InverseSourceColor;
        break;
      case N3DBlendFunc.N3DBlendFunc_SRC_ALPHA:
        bm = Blend.SourceAlpha;
        break;
      case N3DBlendFunc.N3DBlendFunc_ONE_MINUS_SRC_ALPHA:
        bm = Blend.InverseSourceAlpha;
        break;
      case N3DBlendFunc.N3DBlendFunc_DST_ALPHA:
        bm = Blend.DestinationAlpha;
        break;
      case N3DBlendFunc.N3DBlendFunc_ONE_MINUS_DST_ALPHA:
        bm = Blend.InverseDestinationAlpha;
        break;
      case N3DBlendFunc.N3DBlendFunc_DST_COLOR:
        bm = Blend.DestinationColor;
        break;
      case N3DBlendFunc.N3DBlendFunc_ONE_MINUS_DST_COLOR:
        bm = Blend.InverseDestinationColor;
        break;
      case N3DBlendFunc.N3DBlendFunc_SRC_ALPHA_SATURATE:
        bm = Blend.SourceAlphaSaturation;
        break;
      case N3DBlendFunc.N3DBlendFunc_CONSTANT_COLOR:
        bm = Blend.BlendFactor;
        break;
      case N3DBlendFunc.N3DBlendFunc_ONE_MINUS_CONSTANT_COLOR:
        bm = Blend.InverseBlendFactor;
        break;
      // XNA's Blend has a single constant blend factor, so the constant-alpha factors reuse
      // BlendFactor and InverseBlendFactor, the same as the constant-colour ones.
      case N3DBlendFunc.N3DBlendFunc_CONSTANT_ALPHA:
        bm = Blend.BlendFactor;
        break;

      case N3DBlendFunc.N3DBlendFunc_ONE_MINUS_CONSTANT_ALPHA:
        bm = Blend.InverseBlendFactor;
        break;
      }
      return bm;
    }
    
    /// <summary>
    /// Converts a GL-style blend equation into an XNA BlendFunction. Any value not listed keeps
    /// Add.
    /// </summary>
    private BlendFunction GL2XNABlendOp(N3DBlendOp bo) {
      BlendFunction bm = BlendFunction.Add;
      switch(bo) {
      case N3DBlendOp.N3DBlendOp_ADD:
        bm = BlendFunction.Add;
        break;
      case N3DBlendOp.N3DBlendOp_MIN:
        bm = BlendFunction.Min;
        break;
      case N3DBlendOp.N3DBlendOp_MAX:
        bm = BlendFunction.Max;
        break;
      case N3DBlendOp.N3DBlendOp_SUBTRACT:
        bm = BlendFunction.Subtract;
        break;
      case N3DBlendOp.N3DBlendOp_REVERSE_SUBTRACT:
        bm = BlendFunction.ReverseSubtract;
        break;
      }
      return bm;
    }
    
    /// <summary>
    /// Each material gets the effect it names. A DualTexture material draws its second pass through
    /// its own BasicEffect, and the model keeps the DualTextureEffect. The material's colours go to
    /// BasicEffect materials only.
    /// </summary>
    public bool LoadEffects() {
      GraphicsDevice graphicsDevice = XnaGame.Instance.GraphicsDevice;

      // Resets the recorded tint to white, so GetModelDiffuseColor reports no tint until
      // SetModelDiffuseColor runs.
      pDiffuseColor = new Color(1.0f,1.0f,1.0f,1.0f);
      for (int i=0; i<nNumMaterial; ++i) {
        // A material without an effect name gets a plain BasicEffect.
        if(pMaterial[i].pszEffectName == null) {
          // Create a default BasicEffect
          pMaterial[i].pEffect = new BasicEffect(graphicsDevice);
          pMaterial[i].nEffectType = N3DEffectType.Basic;
        }
        else {
          // Determine the effect type
          if(pMaterial[i].pszEffectName.CompareTo("Basic") == 0) {
            pMaterial[i].pEffect = new BasicEffect(graphicsDevice);
            pMaterial[i].nEffectType = N3DEffectType.Basic;
          }
          else if(pMaterial[i].pszEffectName.CompareTo("DualTexture") == 0) {
            // Every DualTexture material replaces the model-level instance, so when several
            // materials ask for it only the last one's effect survives.
            dualTextureEffect = new DualTextureEffect(graphicsDevice);
            pMaterial[i].pEffect = new BasicEffect(graphicsDevice);
            pMaterial[i].nEffectType = N3DEffectType.DualTexture;
          }
          else if(pMaterial[i].pszEffectName.CompareTo("EnvironmentMap") == 0) {
            pMaterial[i].pEffect = new EnvironmentMapEffect(graphicsDevice);
            pMaterial[i].nEffectType = N3DEffectType.EnvironmentMap;
          }
          else if(pMaterial[i].pszEffectName.CompareTo("Skinned") == 0) {
            pMaterial[i].pEffect = new SkinnedEffect(graphicsDevice);
            pMaterial[i].nEffectType = N3DEffectType.Skinned;
          }
          else if(pMaterial[i].pszEffectName.CompareTo("AlphaTest") == 0) {
            pMaterial[i].pEffect = new AlphaTestEffect(graphicsDevice);
            pMaterial[i].nEffectType = N3DEffectType.AlphaTest;
          }
          else {
            // An unrecognised name still gets a BasicEffect, but nEffectType is not assigned on
            // this path.
            pMaterial[i].pEffect = new BasicEffect(graphicsDevice);
          }
        }
        // The `as` cast yields null for the other effect types, so only BasicEffect materials
        // receive the opacity, diffuse, specular and shininess values.
        BasicEffect beff = pMaterial[i].pEffect as BasicEffect;
        if (beff != null) {
          beff.Alpha = pMaterial[i].fMatOpacity;
          beff.DiffuseColor = new Microsoft.Xna.Framework.Vector3(pMaterial[i].pfMatDiffuse.R, pMaterial[i].pfMatDiffuse.G, pMaterial[i].pfMatDiffuse.B);
          beff.SpecularColor = new Microsoft.Xna.Framework.Vector3(pMaterial[i].pfMatSpecular.R, pMaterial[i].pfMatSpecular.G, pMaterial[i].pfMatSpecular.B);
          // Shininess is scaled by 127, so a shininess of 0.5 becomes a specular power of 63.5.
          beff.SpecularPower = pMaterial[i].fMatShininess * 127;
        }

        // Blending Material Setup
        if((pMaterial[i].nFlags & N3DMaterialFlags.N3DMaterialEnableBlending) != 0) {
          pMaterial[i].pBlendState = new BlendState();

          pMaterial[i].pBlendState.AlphaSourceBlend = GL2XNABlendFunc(pMaterial[i].eBlendSrcA);
          pMaterial[i].pBlendState.ColorSourceBlend = GL2XNABlendFunc(pMaterial[i].eBlendSrcRGB);
          pMaterial[i].pBlendState.ColorSourceBlend = pMaterial[i].pBlendState.AlphaSourceBlend;

          pMaterial[i].pBlendState.ColorDestinationBlend = GL2XNABlendFunc(pMaterial[i].eBlendDstRGB);
          pMaterial[i].pBlendState.AlphaDestinationBlend = GL2XNABlendFunc(pMaterial[i].eBlendDstA);
          pMaterial[i].pBlendState.AlphaDestinationBlend = pMaterial[i].pBlendState.ColorDestinationBlend;

          // The colour and alpha channels each take their own blend equation.
          pMaterial[i].pBlendState.ColorBlendFunction = GL2XNABlendOp(pMaterial[i].eBlendOpRGB);
          pMaterial[i].pBlendState.AlphaBlendFunction = GL2XNABlendOp(pMaterial[i].eBlendOpA);

          // Each float channel is scaled to 0..255 and truncated by the byte cast, so 0.5 becomes
          // 127.5 and then 127.
          pMaterial[i].pBlendState.BlendFactor = new Microsoft.Xna.Framework.Color((byte)(pMaterial[i].pfBlendFactor.R*255), (byte)(pMaterial[i].pfBlendFactor.G * 255), (byte)(pMaterial[i].pfBlendFactor.B * 255), (byte)(pMaterial[i].pfBlendFactor.Alpha * 255));          
        }
        else {
          // BlendState.Opaque is a shared built-in object, so every non-blended material points at
          // the same instance.
          pMaterial[i].pBlendState = BlendState.Opaque;        
        }
      }
      return true;
    }

    /// <summary>
    /// Forces one effect onto every material. The DualTexture case only stores the effect on the
    /// model and relabels the materials.
    /// </summary>
    public void SetEffect(Effect effect, N3DEffectType type) {
      if(type == N3DEffectType.DualTexture) {
        // The explicit cast throws if the effect is not a DualTextureEffect. Each material keeps
        // its existing pEffect.
        dualTextureEffect = (DualTextureEffect)effect;
        for(int i = 0; i < nNumMaterial; ++i) {
          pMaterial[i].nEffectType = type;
        }
      }
      else {
        for(int i = 0; i < nNumMaterial; ++i) {
          // The same instance is assigned to all materials, so a parameter set on it affects every
          // material at once.
          pMaterial[i].pEffect = effect;
          pMaterial[i].nEffectType = type;
        }
      }
    }

    public void UnloadEffects() {
    }
    
    #region Bounding Box Methods
    /// <summary>
    /// Computes the per-axis minimum and maximum over the first nNumberOfVertices positions. The
    /// box is seeded from vertex 0, so the mesh must have at least one vertex.
    /// </summary>
    private void BoundingBoxComputeInterleaved(ref BoundingBox pBoundingBox, N3DVertex[] pVertex, int nNumberOfVertices) {
      int i;

      // Init bounding box with first vertices
      pBoundingBox.Min.X = pVertex[0].sVertex.X;
      pBoundingBox.Max.X = pVertex[0].sVertex.X;
      pBoundingBox.Min.Y = pVertex[0].sVertex.Y;
      pBoundingBox.Max.Y = pVertex[0].sVertex.Y;
      pBoundingBox.Min.Z = pVertex[0].sVertex.Z;
      pBoundingBox.Max.Z = pVertex[0].sVertex.Z;

      for (i = 1; i < nNumberOfVertices; ++i) {
        if (pVertex[i].sVertex.X < pBoundingBox.Min.X) pBoundingBox.Min.X = pVertex[i].sVertex.X;
        if (pVertex[i].sVertex.X > pBoundingBox.Max.X) pBoundingBox.Max.X = pVertex[i].sVertex.X;
        if (pVertex[i].sVertex.Y < pBoundingBox.Min.Y) pBoundingBox.Min.Y = pVertex[i].sVertex.Y;
        if (pVertex[i].sVertex.Y > pBoundingBox.Max.Y) pBoundingBox.Max.Y = pVertex[i].sVertex.Y;
        if (pVertex[i].sVertex.Z < pBoundingBox.Min.Z) pBoundingBox.Min.Z = pVertex[i].sVertex.Z;
        if (pVertex[i].sVertex.Z > pBoundingBox.Max.Z) pBoundingBox.Max.Z = pVertex[i].sVertex.Z;
      }
    }
    
    /// <summary>
    /// Returns the box midpoint, so a box from (0,0,0) to (4,2,6) has its center at (2,1,3).
    /// </summary>
    private Vector3 ComputeCenter(BoundingBox pBoundingBox) {
      // Storage for center point
      Vector3 center;

      center.X = (pBoundingBox.Min.X + pBoundingBox.Max.X) / 2;
      center.Y = (pBoundingBox.Min.Y + pBoundingBox.Max.Y) / 2;
      center.Z = (pBoundingBox.Min.Z + pBoundingBox.Max.Z) / 2;

      return center;
    }
    
    /// <summary>
    /// Computes mesh-local bounds for each mesh, then their union as the model bounds, and finally
    /// copies each mesh's box onto its mesh node. No node transforms are applied here.
    /// </summary>
    public void CalculateBoundaries() {
      // Loop goes through each Mesh, calculating its bounding box from the vertices
      for (int i = 0; i < nNumMesh; ++i)
      {
        // Setup the mesh bounding
        pMesh[i].boundingBox = new BoundingBox();
        // The box is passed by ref so the helper writes straight into the mesh's field.
        BoundingBoxComputeInterleaved(ref pMesh[i].boundingBox, pMesh[i].pInterleaved, pMesh[i].nNumVertex);

        // If there are multiple meshes in the pod, we want a boundingsphere per mesh
        pMesh[i].boundingSphere.Center = ComputeCenter(pMesh[i].boundingBox);
        // The radius is the distance from the center to the Max corner, which is half the box
        // diagonal. A box from (-1,-2,-3) to (1,2,3) gives a radius of sqrt(14), about 3.74.
        pMesh[i].boundingSphere.Radius = Vector3.Distance(pMesh[i].boundingBox.Max, pMesh[i].boundingSphere.Center);
      }

      // Setup Total Model Bounding
      boundingBox = new BoundingBox();
      
      // Loop to find the Largest and Smallest Points
      if (nNumMesh > 0) {
        // The model box starts as mesh 0's box and grows as each further mesh extends it.
        boundingBox.Min.X = pMesh[0].boundingBox.Min.X;
        boundingBox.Max.X = pMesh[0].boundingBox.Max.X;
        boundingBox.Min.Y = pMesh[0].boundingBox.Min.Y;
        boundingBox.Max.Y = pMesh[0].boundingBox.Max.Y;
        boundingBox.Min.Z = pMesh[0].boundingBox.Min.Z;
        boundingBox.Max.Z = pMesh[0].boundingBox.Max.Z;
      
        for (int i = 1; i < nNumMesh; ++i)
        {
          if (pMesh[i].boundingBox.Min.X < boundingBox.Min.X)
            boundingBox.Min.X = pMesh[i].boundingBox.Min.X;
          if (pMesh[i].boundingBox.Max.X > boundingBox.Max.X)
            boundingBox.Max.X = pMesh[i].boundingBox.Max.X;
          if (pMesh[i].boundingBox.Min.Y < boundingBox.Min.Y)
            boundingBox.Min.Y = pMesh[i].boundingBox.Min.Y;
          if (pMesh[i].boundingBox.Max.Y > boundingBox.Max.Y)
            boundingBox.Max.Y = pMesh[i].boundingBox.Max.Y;
          if (pMesh[i].boundingBox.Min.Z < boundingBox.Min.Z)
            boundingBox.Min.Z = pMesh[i].boundingBox.Min.Z;
          if (pMesh[i].boundingBox.Max.Z > boundingBox.Max.Z)
            boundingBox.Max.Z = pMesh[i].boundingBox.Max.Z;
        }
      }

      // With no meshes the box stays at its default, so the sphere is centered at the origin with
      // radius 0.
      boundingSphere.Center = ComputeCenter(boundingBox);
      boundingSphere.Radius = Vector3.Distance(boundingBox.Max, boundingSphere.Center);
      
      // Go through all of the Nodes and attach each Node with 
      // its pertaining Mesh Node, found in pMesh
      for (int i = 0; i < nNumMeshNode; ++i)
      {
        // For these first nNumMeshNode nodes, nIdx indexes pMesh. The node is copied out and then
        // written back, so the array holds the change even if N3DNode is a value type.
        N3DNode node = pNode[i];
        N3DMesh currentMesh = pMesh[node.nIdx];
        node.boundingBox = currentMesh.boundingBox;
        pNode[i] = node;
      }
    }
    #endregion

    /// <summary>
    /// Takes the path without an extension. It returns true only when the file opened, parsed, and
    /// its buffers, textures and effects all loaded.
    /// </summary>
    public bool ReadPODFile(string filename) {
      // This is set before reading because LoadTextures builds texture paths from it.
      pModelPath = Path.GetDirectoryName(filename);

      Stream pf = null;

      // Attempt to read a POD (Noodles N3D) file first.
      if((pf = FileStream.OpenResource(filename + ".pod")) == null)
        pf = FileStream.OpenResource(filename + ".babapod"); // Attempt to load the Baba N3M/N3B file  
      
      // Checking pf for null first keeps PodReader from being handed a stream that does not exist.
      if (pf != null && PodReader.ReadScenePODFromStream(this, pf, false)) {
        CalculateBoundaries();

        // The && operator runs these in order and stops at the first false, so effects are never
        // built if buffers or textures fail.
        if(LoadBuffers() && LoadTextures() && LoadEffects()) {
          return true;
        }
      }
      return false;
    }
    #endregion

    /// <summary>
    /// Must run after loading and before any world-matrix query, because the caches it allocates
    /// are null until then. It leaves the model at frame 0.
    /// </summary>
    public bool InitImpl() {
      fFrame = 0.0f;
      fBlend = 0.0f;
      nFrame = 0;
      
      // The caches are sized by nNumNode, one slot per node.
      pfCache = new float[nNumNode];
      pWmCache = new Matrix[nNumNode];
      pWmZeroCache = new Matrix[nNumNode];
      FlushCache();
      
      return true;
    }

    public void DestroyImpl() {}
    
    /// <summary>
    /// Recomputes every node's frame-0 world matrix and marks each cache slot as frame 0. This
    /// discards any SetWorldMatrix overrides and leaves the model at frame 0 rather than the
    /// caller's frame.
    /// </summary>
    public void FlushCache() {
      SetFrame(0.0f);
      for (int i = 0; i < nNumNode; ++i) {
        GetWorldMatrixNoCache(ref pWmZeroCache[i], i);
        pWmCache[i] = pWmZeroCache[i];
        // Because GetWorldMatrix checks for frame 0 first, a slot marked 0 acts as empty for every
        // non-zero frame.
        pfCache[i] = 0.0f;
      }
    }
    
    public void Destroy() {}

    /// <summary>
    /// Splits a float frame into an integer keyframe and a blend weight. For example, 2.75 gives
    /// nFrame 2 and fBlend 0.75. The cast truncates toward zero, so -0.5 gives nFrame 0 and fBlend
    /// -0.5.
    /// </summary>
    public void SetFrame(float inFrame) {
      // A scene with no frames is treated as static, so nFrame and fBlend stay 0 whatever value is
      // passed in.
      if (nNumFrame != 0) {
        nFrame = (int)inFrame;
        fBlend = inFrame - nFrame;
      } else {
        fBlend = 0;
        nFrame = 0;
      }
      fFrame = inFrame;
    }

    public float GetFrame() {
      return fFrame;
    }

    public float GetNumFrames() {
      return nNumFrame;
    }

    /// <summary>
    /// Samples a node's rotation at nFrame/fBlend and writes it as a matrix. Animated data is
    /// interpolated, static data uses the first quaternion, and a node without rotation data gets
    /// Reset.
    /// </summary>
    public void GetRotationMatrix(ref Matrix mOut, N3DNode node) {
      if (node.pfAnimRotation != null) {
        if ((node.nAnimFlags & N3DAnimationData.N3DHasRotationAni) != 0) {
          Quaternion q1;
          Quaternion q2;
          Quaternion q3;

          int f1, f2;
          if (node.pnAnimRotationIdx != null) {
            f1 = node.pnAnimRotationIdx[nFrame];
            // The next frame is clamped to nNumFrame-1, so on the last frame both keys are the
            // same and the blend has no effect.
            f2 = node.pnAnimRotationIdx[Math.Min(nNumFrame - 1, nFrame + 1)];
          } else {
            // Without an index table, keys are packed at 4 floats (x, y, z, w) per frame, so
            // nFrame 2 reads from offset 8 and the next key from offset 12.
            f1 = 4 * nFrame;
            f2 = 4 * Math.Min(nNumFrame - 1, nFrame + 1);
          }

          q1.X = node.pfAnimRotation[f1 + 0];
          q1.Y = node.pfAnimRotation[f1 + 1];
          q1.Z = node.pfAnimRotation[f1 + 2];
          q1.W = node.pfAnimRotation[f1 + 3];
            
          q2.X = node.pfAnimRotation[f2 + 0];
          q2.Y = node.pfAnimRotation[f2 + 1];
          q2.Z = node.pfAnimRotation[f2 + 2];
          q2.W = node.pfAnimRotation[f2 + 3];
          // The two keys are blended with Slerp, weighted by fBlend.
          Quaternion.Slerp(out q3, q1, q2, fBlend);
          
          // Convert into a matrix
          q3.QuaternionToMatrix(out mOut);
        } else {
          Quaternion q;

          q.X = node.pfAnimRotation[0];
          q.Y = node.pfAnimRotation[1];
          q.Z = node.pfAnimRotation[2];
          q.W = node.pfAnimRotation[3];

          // Convert into a matrix
          q.QuaternionToMatrix(out mOut);
        }
      } else {
        // A node with no rotation data gets mOut.Reset().
        mOut.Reset();
      }
    }

    public Matrix GetRotationMatrix(N3DNode node) {
      Matrix mOut = new Matrix();
      this.GetRotationMatrix(ref mOut, node);
      return mOut;
    }

    /// <summary>
    /// Linearly interpolates three floats between two array offsets. With v1 = (0,0,0), v2 =
    /// (10,20,30) and s = 0.25 the result is (2.5,5,7.5). Each component is read before it is
    /// written, so vOut may alias v1 at the same offset.
    /// </summary>
    private static void Vec3Lerp(ref float[] vOut, int iOut, ref float[] v1, int i1, ref float[] v2, int i2, float s) {
      vOut[iOut] = (v1[i1] + s * (v2[i2] - v1[i1]));
      vOut[1 + iOut] = (v1[1 + i1] + s * (v2[1 + i2] - v1[1 + i1]));
      vOut[2 + iOut] = (v1[2 + i1] + s * (v2[2 + i2] - v1[2 + i1]));
    }

    public void GetScalingMatrix(ref Matrix mOut, N3DNode node) {
      if (node.pfAnimScale != null) {
        if ((node.nAnimFlags & N3DAnimationData.N3DHasScaleAni) != 0) {
          // Without an index table, scale keys are packed at a stride of 7 floats per frame, and
          // the first 3 floats of each key are read.
          float[] scale = new float[3];

          if (node.pnAnimScaleIdx != null) {
            Vec3Lerp(ref scale, 0, ref node.pfAnimScale, node.pnAnimScaleIdx[nFrame], ref node.pfAnimScale, node.pnAnimScaleIdx[Math.Min(nNumFrame - 1, nFrame + 1)], fBlend);
          } else {
            Vec3Lerp(ref scale, 0, ref node.pfAnimScale, 7 * nFrame, ref node.pfAnimScale, 7 * Math.Min(nNumFrame - 1, nFrame + 1), fBlend);
          }

          // The scale goes on the diagonal and the rest is identity, so a scale of (2,3,4)
          // multiplies x, y and z by 2, 3 and 4.
          mOut.M11 = scale[0];
          mOut.M21 = (float)0.0;
          mOut.M31 = (float)0.0;
          mOut.M41 = (float)0.0;

          mOut.M12 = (float)0.0;
          mOut.M22 = scale[1];
          mOut.M32 = (float)0.0;
          mOut.M42 = (float)0.0;

          mOut.M13 = (float)0.0;
          mOut.M23 = (float)0.0;
          mOut.M33 = scale[2];
          mOut.M43 = (float)0.0;

          mOut.M14 = (float)0.0;
          mOut.M24 = (float)0.0;
          mOut.M34 = (float)0.0;
          mOut.M44 = (float)1.0;
        } else {
          mOut.M11 = node.pfAnimScale[0];
          mOut.M21 = (float)0.0;
          mOut.M31 = (float)0.0;
          mOut.M41 = (float)0.0;

          mOut.M12 = (float)0.0;
          mOut.M22 = node.pfAnimScale[1];
          mOut.M32 = (float)0.0;
          mOut.M42 = (float)0.0;

          mOut.M13 = (float)0.0;
          mOut.M23 = (float)0.0;
          mOut.M33 = node.pfAnimScale[2];
          mOut.M43 = (float)0.0;

          mOut.M14 = (float)0.0;
          mOut.M24 = (float)0.0;
          mOut.M34 = (float)0.0;
          mOut.M44 = (float)1.0;
        }
      } else {
        mOut.Reset();
      }
    }

    public Matrix GetScalingMatrix(N3DNode node) {
      Matrix mOut = new Matrix();
      this.GetScalingMatrix(ref mOut, node);
      return mOut;
    }

    /// <summary>
    /// Writes nothing when the node has no position data, so vOut keeps the caller's value. The
    /// wrapper below then returns a zero vector.
    /// </summary>
    public void GetTranslation(ref Vector3 vOut, N3DNode node) {
      if (node.pfAnimPosition != null) {
        if ((node.nAnimFlags & N3DAnimationData.N3DHasPositionAni)!=0) {
          float[] trans = new float[3];
          if (node.pnAnimPositionIdx != null) {
            Vec3Lerp(ref trans, 0, ref node.pfAnimPosition, node.pnAnimPositionIdx[nFrame], ref node.pfAnimPosition, node.pnAnimPositionIdx[Math.Min(nNumFrame - 1, nFrame + 1)], fBlend);
          } else {
            // Without an index table, position keys are packed at 3 floats per frame, so nFrame 4
            // starts at offset 12.
            Vec3Lerp(ref trans, 0, ref node.pfAnimPosition, 3 * nFrame, ref node.pfAnimPosition, 3 * Math.Min(nNumFrame - 1, nFrame + 1), fBlend);
          }
          vOut.X = trans[0];
          vOut.Y = trans[1];
          vOut.Z = trans[2];
        } else {
          vOut.X = node.pfAnimPosition[0];
          vOut.Y = node.pfAnimPosition[1];
          vOut.Z = node.pfAnimPosition[2];
        }
      }
    }

    public Vector3 GetTranslation(N3DNode node) {
      Vector3 trans = new Vector3();
      this.GetTranslation(ref trans, node);
      return trans;
    }

    /// <summary>
    /// Builds the same interpolated position as GetTranslation, placed in M41..M43 of an otherwise
    /// identity matrix. A node with no position data gets Reset.
    /// </summary>
    public void GetTranslationMatrix(ref Matrix mOut, N3DNode node) {
      if (node.pfAnimPosition != null) {
        if ((node.nAnimFlags & N3DAnimationData.N3DHasPositionAni) != 0) {
          float[] trans = new float[3];

          if (node.pnAnimPositionIdx != null) {
            Vec3Lerp(ref trans, 0, ref node.pfAnimPosition, node.pnAnimPositionIdx[nFrame], ref node.pfAnimPosition, node.pnAnimPositionIdx[Math.Min(nNumFrame - 1, nFrame + 1)], fBlend);
          } else {
            Vec3Lerp(ref trans, 0, ref node.pfAnimPosition, 3 * nFrame, ref node.pfAnimPosition, 3 * Math.Min(nNumFrame - 1, nFrame + 1), fBlend);
          }

          mOut.M11 = 1; mOut.M21 = 0; mOut.M31 = 0; mOut.M41 = trans[0];
          mOut.M12 = 0; mOut.M22 = 1; mOut.M32 = 0; mOut.M42 = trans[1];
          mOut.M13 = 0; mOut.M23 = 0; mOut.M33 = 1; mOut.M43 = trans[2];
          mOut.M14 = 0; mOut.M24 = 0; mOut.M34 = 0; mOut.M44 = 1;
        } else {
          mOut.M11 = 1; mOut.M21 = 0; mOut.M31 = 0; mOut.M41 = node.pfAnimPosition[0];
          mOut.M12 = 0; mOut.M22 = 1; mOut.M32 = 0; mOut.M42 = node.pfAnimPosition[1];
          mOut.M13 = 0; mOut.M23 = 0; mOut.M33 = 1; mOut.M43 = node.pfAnimPosition[2];
          mOut.M14 = 0; mOut.M24 = 0; mOut.M34 = 0; mOut.M44 = 1;
        }
      } else {
        mOut.Reset();
      }
    }

    public Matrix GetTranslationMatrix(N3DNode node) {
      Matrix mOut = new Matrix();
      this.GetTranslationMatrix(ref mOut, node);
      return mOut;
    }

    /// <summary>
    /// Copies 16 consecutive floats into the matrix row by row, M11..M14 first. An index of 32
    /// therefore reads the third matrix in a 16-float-per-frame track.
    /// </summary>
    private void CopyIntoMatrix(ref Matrix mOut, float[] f, int index) {
      mOut.M11 = f[index]; mOut.M12 = f[index + 1]; mOut.M13 = f[index + 2]; mOut.M14 = f[index + 3];
      mOut.M21 = f[index + 4]; mOut.M22 = f[index + 5]; mOut.M23 = f[index + 6]; mOut.M24 = f[index + 7];
      mOut.M31 = f[index + 8]; mOut.M32 = f[index + 9]; mOut.M33 = f[index + 10]; mOut.M34 = f[index + 11];
      mOut.M41 = f[index + 12]; mOut.M42 = f[index + 13]; mOut.M43 = f[index + 14]; mOut.M44 = f[index + 15];
    }

    /// <summary>
    /// Rebuilds a unit quaternion from its stored x, y and z, deriving w from the unit-length rule.
    /// </summary>
    private void UncompressBabaQuaternion(ref Quaternion qOut, float[] data, int index) {
      float x = data[index+0];
      float y = data[index+1];
      float z = data[index+2];
      float w;

      // This is w² = 1 - x² - y² - z². With x = 0.6 and y = z = 0 it gives 0.64, so w = 0.8.
      w = 1.0f - x*x - y*y - z*z;

      // Rounding can push the sum slightly above 1, so a negative value is clamped to 0 instead of
      // being passed to Sqrt.
      if (w < 0.0f) {
        w = 0.0f;
      } else {
        w = (float)Math.Sqrt(w);
        // The sign of w comes from the lowest bit of the first byte BitConverter returns for the x
        // float. When that bit is set, w is negated.
        byte[] bytes = BitConverter.GetBytes(data[index]);
        if ((bytes[0] & (byte)1) != 0) {
          w = -w;
        }
      }

      qOut.X = x;
      qOut.Y = y;
      qOut.Z = z;
      qOut.W = w;
    }
    
    /// <summary>
    /// Does the same as UncompressBabaQuaternion for 16-bit fixed-point input. The sign of w comes
    /// from the lowest bit of the raw x short.
    /// </summary>
    private void UncompressBabaQuaternionFixed(ref Quaternion qOut, short[] data, int index) {
      // Each value is divided by 0x4000 (16384), so 16384 reads as 1.0 and 8192 as 0.5.
      float x = (float)data[index + 0] / 0x4000;
      float y = (float)data[index + 1] / 0x4000;
      float z = (float)data[index + 2] / 0x4000;
      float w;

      w = 1.0f - x*x - y*y - z*z;

      if (w < 0.0f) {
        w = 0.0f;
      } else {
        w = (float)Math.Sqrt(w);
        if ((data[index] & (byte)1) != 0) {
          w = -w;
        }
      }

      qOut.X = x;
      qOut.Y = y;
      qOut.Z = z;
      qOut.W = w;
    }

    /// <summary>
    /// Each key holds quaternion x, y, z at index+0..2 and a translation at index+3..5. When
    /// blending, the next key's values are read at index+6..11.
    /// </summary>
    private void UncompressBabaMatrix(ref Matrix mOut, float[] data, int index, float blend) {
      Quaternion q = Quaternion.CreateIdentity();
      UncompressBabaQuaternion(ref q, data, index);
      float[] s = new float[3];
      s[0] = data[index + 3];
      s[1] = data[index + 4];
      s[2] = data[index + 5];

      // Blend weights of 0.01 or less skip the interpolation and use the current key as it is.
      if (blend > 0.01f) {
        Quaternion q2 = Quaternion.CreateIdentity();
        UncompressBabaQuaternion(ref q2, data, index + 6);
        Vec3Lerp(ref s, 0, ref data, index + 3, ref data, index + 9, blend);
        Quaternion.Slerp(out q, q, q2, blend);
      }

      // The quaternion becomes the rotation part, and the translation is written into row 4
      // afterwards.
      q.QuaternionToMatrix(out mOut);
      mOut.M41 = s[0];
      mOut.M42 = s[1];
      mOut.M43 = s[2];
    }

    private void UncompressBabaMatrixFixed(ref Matrix mOut, short[] data, int index, float blend) {
      Quaternion q = Quaternion.CreateIdentity();
      float[] s = new float[3];

      UncompressBabaQuaternionFixed(ref q, data, index);
      // Translations are divided by 0x40 (64), so a stored 640 reads as 10.0.
      s[0] = (float)data[index + 3] / 0x40;
      s[1] = (float)data[index + 4] / 0x40;
      s[2] = (float)data[index + 5] / 0x40;

      if (blend > 0.01f) {
        Quaternion q2 = Quaternion.CreateIdentity();
        UncompressBabaQuaternionFixed(ref q2, data, index + 6);
        float[] s2 = new float[3];
        s2[0] = (float)data[index + 9] / 0x40;
        s2[1] = (float)data[index + 10] / 0x40;
        s2[2] = (float)data[index + 11] / 0x40;
        // s is both the output and the first input. This works because Vec3Lerp reads each
        // component before overwriting it.
        Vec3Lerp(ref s, 0, ref s, 0, ref s2, 0, blend);
        Quaternion.Slerp(out q, q, q2, blend);
      }

      q.QuaternionToMatrix(out mOut);
      mOut.M41 = s[0];
      mOut.M42 = s[1];
      mOut.M43 = s[2];
    }

    /// <summary>
    /// Chooses how to read a node's baked matrix track, checking in this order: float Baba keys,
    /// fixed Baba keys, full 16-float matrices per frame, and finally the first matrix as a static
    /// pose.
    /// </summary>
    public void GetTransformationMatrix(ref Matrix mOut, N3DNode node) {
      if (node.AnimMatrixDataFloat != null || node.AnimMatrixDataShort != null) {
        if ((node.nAnimFlags & N3DAnimationData.N3DHasBabaMatrixAni) != 0) {
          this.UncompressBabaMatrix(ref mOut, node.AnimMatrixDataFloat, 6 * nFrame, fBlend);
        } else if ((node.nAnimFlags & N3DAnimationData.N3DHasBabaMatrixAniFixed) != 0) {
          this.UncompressBabaMatrixFixed(ref mOut, node.AnimMatrixDataShort, 6 * nFrame, fBlend);
        } else if ((node.nAnimFlags & N3DAnimationData.N3DHasMatrixAni) != 0) {
          if (node.pnAnimMatrixIdx != null) {
            // The index table gives each frame's float offset into the matrix data directly.
            this.CopyIntoMatrix(ref mOut, node.AnimMatrixDataFloat, node.pnAnimMatrixIdx[nFrame]);
          } else {
            // Faster version
            CopyIntoMatrix(ref mOut, node.AnimMatrixDataFloat, 16 * nFrame);
          }
        } else {
          CopyIntoMatrix(ref mOut, node.AnimMatrixDataFloat, 0);
        }
      } else {
        mOut.Reset();
      }
    }

    /// <summary>
    /// Writes only the frame-zero cache. Root nodes store mIn as given. Any other node combines mIn
    /// with its parent's world matrix at frame 0 before storing it; the caller's frame is kept.
    /// </summary>
    public void SetWorldMatrix(Matrix mIn, int nIdx) {
      {
        Matrix parent = Matrix.CreateIdentity();
        // The caller's frame is saved so it can be restored after sampling the parent at frame 0.
        // SetFrame then recomputes nFrame and fBlend from it.
        float oldFrame = fFrame;
        
        // Assume no one will animate Nodes that are directly under the root. Check Node for some special Zero frame?
        if (pNode[nIdx].nIdxParent < 0) // Only valid for world_n3 files
        {
          pWmZeroCache[nIdx] = mIn;
          return;
        }
        
        // The parent is evaluated at frame 0 without the cache, because the stored value is a
        // frame-0 world matrix.
        SetFrame(0.0f);
        this.GetWorldMatrixNoCache(ref parent, pNode[nIdx].nIdxParent);
        SetFrame(oldFrame);
        mIn.Multiply(parent);
        pWmZeroCache[nIdx] = mIn;
      } 
    }

    /// <summary>
    /// Builds a node's world matrix from its animation data at the current frame, then combines it
    /// with its parent's matrix by recursing up nIdxParent until a negative parent index. It does
    /// not read pWmZeroCache, so SetWorldMatrix overrides do not reach child nodes through this
    /// path.
    /// </summary>
    public void GetWorldMatrixNoCache(ref Matrix mOut, int nIdx) {
      {
        Matrix mTrs = new Matrix();
        N3DNode node = pNode[nIdx];

        if (node.AnimMatrixDataFloat != null || node.AnimMatrixDataShort != null) {
          // A baked matrix track takes precedence over separate scale, rotation and translation
          // tracks.
          this.GetTransformationMatrix(ref mOut, node);
        } else {
          // Scale, rotation and translation are combined in that order, with mTrs reused as
          // scratch space for each part.
          this.GetScalingMatrix(ref mOut, node);

          this.GetRotationMatrix(ref mTrs, node);
          mOut.Multiply(mTrs);

          this.GetTranslationMatrix(ref mTrs, node);
          mOut.Multiply(mTrs);
        }

        if (node.nIdxParent < 0) {
          return;
        }

        {                  
          // Each ancestor costs one more recursive call, and every level re-samples its own
          // keyframes.
          this.GetWorldMatrixNoCache(ref mTrs, node.nIdxParent);
          mOut.Multiply(mTrs);
        }
      } 
    }

    public Matrix GetWorldMatrixNoCache(int nIdx) {
      Matrix mOut = new Matrix();
      this.GetWorldMatrixNoCache(ref mOut, nIdx);
      return mOut;
    }

    /// <summary>
    /// Returns the world matrix in three steps: frame 0 is served from pWmZeroCache, a repeat of
    /// the frame stored for this node returns pWmCache, and anything else is computed and stored.
    /// Requires InitImpl to have run first.
    /// </summary>
    public void GetWorldMatrix(ref Matrix mOut, int nIdx) {
      if (fFrame == 0.0f) {
        mOut = pWmZeroCache[nIdx];
        return;
      }
      // The test is exact float equality, and each node caches only its last frame, so alternating
      // between two frames recomputes every time.
      if (fFrame == pfCache[nIdx]) {
        mOut = pWmCache[nIdx];
        return;
      }
      this.GetWorldMatrixNoCache(ref mOut, nIdx);
      pfCache[nIdx] = fFrame;
      pWmCache[nIdx] = mOut;
    }

    public Matrix GetWorldMatrix(int nIdx) {
      Matrix mOut = new Matrix();
      this.GetWorldMatrix(ref mOut, nIdx);
      return mOut;
    }

    /// <summary>
    /// Computes a skinning matrix. The mesh's frame-0 world matrix is taken into the bone's frame-0
    /// space through the inverse bone matrix, then carried out by the bone's matrix at the current
    /// frame.
    /// </summary>
    public void GetBoneWorldMatrix(ref Matrix mOut, int meshIndex, int boneIndex) {
      Matrix mBone = new Matrix();
      mOut = new Matrix();

      float oldFrame = fFrame;
      SetFrame(0);

      // With the frame set to 0, both of these reads come from pWmZeroCache.
      this.GetWorldMatrix(ref mOut, meshIndex);
      this.GetWorldMatrix(ref mBone, boneIndex);
      mBone.Invert();
      mOut.Multiply(mBone);     

      // Restoring the caller's frame here makes the second bone lookup use the current animation
      // pose.
      SetFrame(oldFrame);

      this.GetWorldMatrix(ref mBone, boneIndex);
      mOut.Multiply(mBone);
    }

    public Matrix GetBoneWorldMatrix(int meshIndex, int boneIndex) {
      Matrix mOut = new Matrix();
      this.GetBoneWorldMatrix(ref mOut, meshIndex, boneIndex);
      return mOut;
    }

    /// <summary>
    /// Returns the camera's field of view and fills the eye position, a look-at point one unit
    /// along the camera's view axis, and an up vector. All are taken from the camera node's world
    /// matrix.
    /// </summary>
    public float GetCamera(out Vector3 vFrom, out Vector3 vTo, out Vector3 vUp, int nIdx) {
      Matrix mCam = new Matrix();      
      vFrom = new Vector3();
      vTo = new Vector3();
      vUp = new Vector3();
      N3DCamera cam;
      // Camera nodes follow the mesh and light nodes. With 3 mesh nodes and 2 lights, camera 0 is
      // node 5.
      N3DNode node = pNode[nNumMeshNode + nNumLight + nIdx];

      cam = pCamera[node.nIdx];
      GetWorldMatrix(ref mCam, nNumMeshNode + nNumLight + nIdx);

      // Camera looking down -z axis, inverted y axis.
      vFrom.X = mCam.M41;
      vFrom.Y = mCam.M42;
      vFrom.Z = mCam.M43;
      // The look-at point is the position minus the matrix's second row.
      vTo.X = -mCam.M21 + mCam.M41;
      vTo.Y = -mCam.M22 + mCam.M42;
      vTo.Z = -mCam.M23 + mCam.M43;

      // The up vector is the negated third row.
      vUp.X = -mCam.M31;
      vUp.Y = -mCam.M32;
      vUp.Z = -mCam.M33;

      // An animated FOV is blended between the nFrame entry and the next one by fBlend. Otherwise
      // the fixed fFOV is returned.
      if (cam.pfAnimFOV != null) {
        return cam.pfAnimFOV[nFrame] + fBlend * (cam.pfAnimFOV[nFrame + 1] - cam.pfAnimFOV[nFrame]);
      } else {
        return cam.fFOV;
      }
    }

    /// <summary>
    /// Like GetCamera, but the look-at point is the world position of the camera's target node. vTo
    /// is only written when the camera has a target (nIdxTarget &gt;= 0), and otherwise keeps the
    /// caller's value.
    /// </summary>
    public float GetCameraPos(ref Vector3 vFrom, ref Vector3 vTo, int nIdx) {
      Matrix mCam = new Matrix();
      N3DCamera cam;
      N3DNode node = pNode[nNumMeshNode + nNumLight + nIdx];
      
      GetWorldMatrix(ref mCam, nNumMeshNode + nNumLight + nIdx);
      
      vFrom.X = mCam.M41;
      vFrom.Y = mCam.M42;
      vFrom.Z = mCam.M43;
      cam = pCamera[node.nIdx];
      if (cam.nIdxTarget >= 0) {
        GetWorldMatrix(ref mCam, cam.nIdxTarget);

        vTo.X = mCam.M41;
        vTo.Y = mCam.M42;
        vTo.Z = mCam.M43;
      }
      if (cam.pfAnimFOV != null) {
        return cam.pfAnimFOV[nFrame] + fBlend * (cam.pfAnimFOV[nFrame + 1] - cam.pfAnimFOV[nFrame]);
      } else {
        return cam.fFOV;
      }
    }

    /// <summary>
    /// Light nodes follow the mesh nodes, so light nIdx is node nNumMeshNode + nIdx. The position
    /// comes from row 4 and the direction is the negated second row.
    /// </summary>
    public void GetLight(ref Vector3 vPos, ref Vector3 vDir, int nIdx) {
      Matrix mLight = new Matrix();

      GetWorldMatrix(ref mLight, nNumMeshNode + nIdx);
      vPos.X = mLight.M41;
      vPos.Y = mLight.M42;
      vPos.Z = mLight.M43;
      vDir.X = -mLight.M21;
      vDir.Y = -mLight.M22;
      vDir.Z = -mLight.M23;
    }
    
    public Vector4 GetLightPosition(int u32Idx) {
      Vector3 vPos = new Vector3();      
      Vector3 vDir = new Vector3();
      GetLight(ref vPos, ref vDir, u32Idx);
      
      // The position is returned with w = 1.
      return new Vector4(vPos.X, vPos.Y, vPos.Z, 1);
    }
    
    public Vector4 GetLightDirection(int u32Idx) {
      Vector3 vPos = new Vector3();      
      Vector3 vDir = new Vector3();
      GetLight(ref vPos, ref vDir, u32Idx);
      
      // The direction is also returned with w = 1.
      return new Vector4(vDir.X, vDir.Y, vDir.Z, 1);
    }


    /// <summary>
    /// Returns the byte size of one component of a vertex data type. Packed types such as DEC3N and
    /// the colour formats count as one 4-byte unit, and unknown types give 0.
    /// </summary>
    public static int ModelDataTypeSize(N3DDataType type) {
      int size = 0;

      switch (type) {
      case N3DDataType.N3DDataFloat:
      case N3DDataType.N3DDataInt:
        size = 4;
        break;
      case N3DDataType.N3DDataByte:
      case N3DDataType.N3DDataByteNorm:
      case N3DDataType.N3DDataUnsignedByte:
      case N3DDataType.N3DDataUnsignedByteNorm:
        size = 1;
        break;
      case N3DDataType.N3DDataShort:
      case N3DDataType.N3DDataShortNorm:
      case N3DDataType.N3DDataUnsignedShort:
      case N3DDataType.N3DDataUnsignedShortNorm:
        size = 2;
        break;
      case N3DDataType.N3DDataRGBA:
      case N3DDataType.N3DDataARGB:
      case N3DDataType.N3DDataD3DCOLOR:
      case N3DDataType.N3DDataUBYTE4:
      case N3DDataType.N3DDataDEC3N:
      case N3DDataType.N3DDataFixed16_16:
        size = 4;
        break;
      default: break;
      }

      return size;
    }

    /// <summary>
    /// Returns how many values one element of a type packs: 3 for DEC3N, 4 for the colour and
    /// UBYTE4 types, and 1 for plain scalars. Unknown types give 0.
    /// </summary>
    public static int ModelDataTypeComponentCount(N3DDataType type) {
      int count = 0;
      switch (type) {
      case N3DDataType.N3DDataFloat:
      case N3DDataType.N3DDataInt:
      case N3DDataType.N3DDataUnsignedByte:
      case N3DDataType.N3DDataByte:
      case N3DDataType.N3DDataByteNorm:
      case N3DDataType.N3DDataUnsignedByteNorm:
      case N3DDataType.N3DDataShort:
      case N3DDataType.N3DDataShortNorm:
      case N3DDataType.N3DDataUnsignedShort:
      case N3DDataType.N3DDataUnsignedShortNorm:
      case N3DDataType.N3DDataFixed16_16:
        count = 1;
        break;
      case N3DDataType.N3DDataDEC3N:
        count = 3;
        break;
      case N3DDataType.N3DDataRGBA:
      case N3DDataType.N3DDataARGB:
      case N3DDataType.N3DDataD3DCOLOR:
      case N3DDataType.N3DDataUBYTE4:
        count = 4;
        break;
      default: break;
      }
      return count;
    }

    /// <summary>
    /// The stride is the component size times data.n, so float data with n = 3 has a stride of 12
    /// bytes.
    /// </summary>
    public static int ModelDataStride(N3DData data) {
      return ModelDataTypeSize(data.eType) * data.n;
    }

    /// <summary>
    /// Each face contributes three indices.
    /// </summary>
    public static int ModelCountIndices(N3DMesh mesh) {
      return mesh.nNumFaces * 3; // 3 Indices Per Face
    }

    public BoundingBox GetBoundingBox() {
      return boundingBox;
    }

    public BoundingSphere GetBoundingSphere() {
      return boundingSphere;
    }

    /// <summary>
    /// Returns the box of the first node whose name matches, or a default zero-size box when none
    /// does. Nodes without a name are skipped, and a null name argument throws.
    /// </summary>
    public BoundingBox GetNodeBoundingBox(string name) {
      // Loop to find the corresponding named node in the Node array
      for (int i = 0; i < nNumNode; ++i)
      {
        if (pNode[i].pszName != null && name.CompareTo(pNode[i].pszName) == 0)
        {
          return pNode[i].boundingBox;
        }
      }

      return new BoundingBox();
    }

    /// <summary>
    /// Returns the stored sphere of the first node whose name matches, or a default sphere when
    /// none does.
    /// </summary>
    public BoundingSphere GetNodeBoundingSphere(string name) {
      // Loop to find the corresponding named node in the Node array
      for (int i = 0; i < nNumNode; ++i)
      {
        if (pNode[i].pszName != null && name.CompareTo(pNode[i].pszName) == 0)
        {
          return pNode[i].boundingSphere;
        }
      }
      return new BoundingSphere();
    }

    /// <summary>
    /// Returns the identity matrix when no node matches the name. Otherwise it returns the node's
    /// cached world matrix at the current frame.
    /// </summary>
    public Matrix GetNodeMatrix(string name) {
      Matrix World = Matrix.CreateIdentity();
      // Loop to find the corresponding named node in the Node array
      for (int i = 0; i < nNumNode; ++i) {
        if (pNode[i].pszName != null && name.CompareTo(pNode[i].pszName) == 0) {
          GetWorldMatrix(ref World, i);
          return World;
        }
      }
      return World;
    }

    /// <summary>
    /// The index goes straight to GetWorldMatrix with no range check.
    /// </summary>
    public Matrix GetNodeMatrix(int index) {
      Matrix World = new Matrix();
      GetWorldMatrix(ref World, index);
      return World;
    }

    /// <summary>
    /// Applies the matrix to every node with the given name, not just the first one. The change
    /// only shows at frame 0, because SetWorldMatrix writes only pWmZeroCache.
    /// </summary>
    public void SetNodeMatrix(string name, Matrix mIn) {
      // Loop to find the corresponding named node in the Node array
      for (int i = 0; i < nNumNode; ++i)
        if (pNode[i].pszName != null && name.CompareTo(pNode[i].pszName) == 0)
          SetWorldMatrix(mIn, i);
    }

    public void SetNodeMatrix(int index, Matrix mIn) {
      SetWorldMatrix(mIn, index);
    }

    /// <summary>
    /// Returns the first node whose name matches, or -1 when none does.
    /// </summary>
    public int GetNodeIndex(string name) {
      // Loop to find the corresponding named node in the Node array
      for (int i = 0; i < nNumNode; ++i)
        if (pNode[i].pszName != null && name.CompareTo(pNode[i].pszName) == 0)
          return i;
      return -1;
    }

    /// <summary>
    /// Names are compared against the stripped names LoadTextures stored, so callers pass "wood"
    /// rather than "maps/wood.png". Returns null when nothing matches.
    /// </summary>
    public Texture2D GetTexture(string textureName) {
      // Loop to find the corresponding named texture in the Texture array
      for (int i = 0; i < nNumTexture; ++i)
      {
        if (textureName.CompareTo(pTexture[i].pszName) == 0)
        {
          return pTextureArray[i];
        }
      }
      return null;
    }

    /// <summary>
    /// Every texture entry with the given name is replaced. The return value reports whether at
    /// least one matched.
    /// </summary>
    public bool ReplaceTexture(string textureName, Texture2D newTexture) {
      bool found = false;

      // Loop to find the corresponding named texture in the Texture array
      for (int i = 0; i < nNumTexture; ++i)
      {
        if (textureName.CompareTo(pTexture[i].pszName) == 0)
        {
          pTextureArray[i] = newTexture;
          found = true;
        }
      }
      return found;
    }

    /// <summary>
    /// Returns false without changing anything when CreateCachedTexture returns null.
    /// </summary>
    public bool ReplaceTexture(string textureName, string replacementName) {
      Texture2D texture = Texture2D.CreateCachedTexture(replacementName);
      if(texture == null) {
        return false;
      }
      return ReplaceTexture(textureName, texture);
    }

    public void ConvertToLines() {}

    public void ConvertToTriangles() {}

    public void SetEffectUniformIValue(string effectName, int valueIndex, int value) {}

    public void SetEffectUniformFValue(string effectName, int valueIndex, float value) {}

    public void SetEffectUniformColor(string effectName, int valueIndex, Color value) {}

    /// <summary>
    /// Each matching material's effect is cast to BasicEffect, so the cast throws for a material
    /// that holds another effect type.
    /// </summary>
    public void SetMaterialDiffuseColor(string matName, Color theColor) {
      for(int i = 0; i < nNumMaterial; ++i) {
        if(matName.Equals(pMaterial[i].pszName)) {
          BasicEffect bmat = (BasicEffect)pMaterial[i].pEffect;
          bmat.DiffuseColor = new Microsoft.Xna.Framework.Vector3(theColor.R, theColor.G, theColor.B);
        }
      }
    }

    /// <summary>
    /// Reads the diffuse colour back from the first matching material's BasicEffect. Returns a
    /// default Color when no material matches.
    /// </summary>
    public Color GetMaterialDiffuseColor(string matName) {
      for(int i = 0; i < nNumMaterial; ++i) {
        if(matName.Equals(pMaterial[i].pszName)) {
          BasicEffect bmat = (BasicEffect)pMaterial[i].pEffect;
          return new Color(bmat.DiffuseColor.X, bmat.DiffuseColor.Y, bmat.DiffuseColor.Z);
        }
      }
      return new Color();
    }

    /// <summary>
    /// Records the tint and applies it to every material, which requires every material to hold a
    /// BasicEffect.
    /// </summary>
    public void SetModelDiffuseColor(Color theColor) {
      pDiffuseColor = theColor;
      for(int i = 0; i < nNumMaterial; ++i) {
        BasicEffect bmat = (BasicEffect)pMaterial[i].pEffect;
        // The tint multiplies each material's own diffuse colour channel by channel, so it scales
        // the loaded colours rather than replacing them.
        bmat.DiffuseColor = new Microsoft.Xna.Framework.Vector3(pMaterial[i].pfMatDiffuse.R * theColor.R, pMaterial[i].pfMatDiffuse.G * theColor.G, pMaterial[i].pfMatDiffuse.B * theColor.B);
      }
    }

    public Color GetModelDiffuseColor() {
      return pDiffuseColor;
    }
    #region Get Model Matrices
    /// <summary>
    /// Searches num entries starting at offset for an exact float match on x, y and z, and returns
    /// the absolute index or -1. A num of zero or less finds nothing.
    /// </summary>
    internal int VertInArray(Vector3 vertex, Vector3[] vertexList, int offset, int num) {
      for(int i = 0; i < num; ++i) {
        if(vertexList[i + offset].X == vertex.X &&
          vertexList[i + offset].Y == vertex.Y &&
          vertexList[i + offset].Z == vertex.Z) {
          return (i + offset);
        }
      }
      return -1;
    }

    /// <summary>
    /// Redirects every index that points at the duplicate so it points at the kept vertex instead.
    /// </summary>
    internal void IndexUsesThisInstead(int[] indiceList, int inIndex, int outIndex) {
      for(int i = 0; i < indiceList.Length; ++i) {
        if(indiceList[i] == inIndex) {
          indiceList[i] = outIndex;
        }
      }
    }

    /// <summary>
    /// Runs after IndexUsesThisInstead, so no index still equals the removed slot. The decrement
    /// shifts only the indices above it, so index 13 becomes 12.
    /// </summary>
    internal void MoveAllIndexesDownByOne(int[] indiceList, int index) {
      for(int i = 0; i < indiceList.Length; ++i) {
        if(indiceList[i] >= index) {
          --indiceList[i];
        }
      }
    }

    /// <summary>
    /// Shifts the tail left by one. The last slot keeps a stale copy, and the caller's live count
    /// decides which entries are real.
    /// </summary>
    internal void RemoveThisVertexFromList(Vector3[] vertexList, int index) {
      for(int i = index; i < vertexList.Length - 1; ++i) {
        vertexList[i] = vertexList[i + 1];
      }
    }

    /// <summary>
    /// Returns the vertex positions and triangle indices of one mesh node in mesh-local space, with
    /// no world transform, with identical positions merged.
    /// </summary>
    public void GetNodeVerticesAndIndices(int iNode, out Vector3[] vertexList, out int[] indiceList, N3DModelFace face) {
      int i, j, numVert, numOut, numBefore;
      int currVertAdd, currIndexAdd;
      N3DMesh currMesh;
      N3DNode node;
      node = pNode[iNode];
      // nIdx indexes pMesh only for the mesh nodes at the front of pNode.
      currMesh = pMesh[node.nIdx];

      numVert = currMesh.nNumVertex;
      numOut = currMesh.nNumFaces;
      vertexList = new Vector3[numVert];
      indiceList = new int[numOut * 3];

      currVertAdd = 0;
      currIndexAdd = 0;
      int offset = 0;

      for(j = 0; j < currMesh.nNumVertex; ++j) {
        vertexList[currVertAdd].X = currMesh.pInterleaved[j].sVertex.X;
        vertexList[currVertAdd].Y = currMesh.pInterleaved[j].sVertex.Y;
        vertexList[currVertAdd].Z = currMesh.pInterleaved[j].sVertex.Z;
        ++currVertAdd;
      }

      for(j = 0; j < currMesh.nNumFaces * 3; j += 3) {
        // FRONT keeps the stored winding. Any other value reverses each triangle to the order j+2,
        // j+1, j, which flips which side faces front.
        if(face == N3DModelFace.FRONT) {
          indiceList[currIndexAdd] = currMesh.sFaces.pUShort[j] + offset;
          indiceList[currIndexAdd + 1] = currMesh.sFaces.pUShort[j + 1] + offset;
          indiceList[currIndexAdd + 2] = currMesh.sFaces.pUShort[j + 2] + offset;
          currIndexAdd += 3;
        }
        else {
          indiceList[currIndexAdd] = currMesh.sFaces.pUShort[j + 2] + offset;
          indiceList[currIndexAdd + 1] = currMesh.sFaces.pUShort[j + 1] + offset;
          indiceList[currIndexAdd + 2] = currMesh.sFaces.pUShort[j] + offset;
          currIndexAdd += 3;
        }
      }
      // A single mesh is copied here, so offset stays 0 for its indices.
      offset += currMesh.nNumVertex;
      // The merge loop below keeps the first copy of each position. For vertices A, B, A with
      // indices 0, 1, 2: index 2 becomes 0, no index lies above the removed slot, vertex 2 is
      // dropped, and the result is A, B with indices 0, 1, 0. The loop bound stays numVert, and
      // once i passes the live count the search length is zero or less. Every removal scans the
      // whole index list.
      currVertAdd = numVert;
      // Clean Up the List
      // Iterate through all the vertices
      for(i = 0; i < numVert; ++i) {
        // Going through the rest of the list
        numBefore = VertInArray(vertexList[i], vertexList, i + 1, currVertAdd - i - 1);

        // Check to see if a vert sits in the list at an index bigger then current
        while(numBefore >= 0) {
          // change from numbefore to i value in "model indices", ie wherever numBefore was refered to in indices list refer to i now
          IndexUsesThisInstead(indiceList, numBefore, i);

          // move the indexes pointing to verts after numbefore out of the way by one, ie 13 becomes 12
          // because there is going to be one less vert, so the rest has to move down
          MoveAllIndexesDownByOne(indiceList, numBefore);

          // then go through deleting the repeat vert at numbefore, by shifting all the
          // verts after numbefore forward one, thereby making the vert at numbefore the
          // old one after it.
          RemoveThisVertexFromList(vertexList, numBefore);

          // decrement related counters
          --currVertAdd;

          // repeat until all repeats have been removed, numBefore will be -1 if
          // no repeat vert was found
          numBefore = VertInArray(vertexList[i], vertexList, i + 1, currVertAdd - i - 1);
        }
      }

      // shrink the vertexList
      Array.Resize(ref vertexList, currVertAdd);
    }
    
    /// <summary>
    /// Extracts the vertices and indices of the first node whose name matches. When none matches,
    /// both outputs are empty arrays rather than null.
    /// </summary>
    public void GetNodeVerticesAndIndices(string name, out Vector3[] vertexList, out int[] indiceList, N3DModelFace face) {
      // Loop to find the corresponding named node in the Node array
      for(int i = 0; i < nNumNode; ++i) {
        if(pNode[i].pszName != null && name.CompareTo(pNode[i].pszName) == 0) {
          GetNodeVerticesAndIndices(i, out vertexList, out indiceList, face);
          return;
        }
      }
      vertexList = new Vector3[0];
      indiceList = new int[0];
    }

    /// <summary>
    /// Concatenates every mesh once in mesh-local space, ignoring nodes and instancing, then merges
    /// identical positions across meshes.
    /// </summary>
    public void GetModelVerticesAndIndices(out Vector3[] vertexList, out int[] indiceList, N3DModelFace face) {
      int i, j, numVert, numOut, numBefore;
      int currVertAdd, currIndexAdd;
      numVert = 0;
      numOut = 0;
      for(i = 0; i < nNumMesh; ++i) {
        // Totals are summed first so both output arrays are allocated once at full size.
        numVert += pMesh[i].nNumVertex;
        numOut += pMesh[i].nNumFaces;
      }

      vertexList = new Vector3[numVert];
      indiceList = new int[numOut * 3];
      currVertAdd = 0;
      currIndexAdd = 0;
      int offset = 0;

      for(i = 0; i < nNumMesh; ++i) {
        for(j = 0; j < pMesh[i].nNumVertex; ++j) {
          vertexList[currVertAdd].X = pMesh[i].pInterleaved[j].sVertex.X;
          vertexList[currVertAdd].Y = pMesh[i].pInterleaved[j].sVertex.Y;
          vertexList[currVertAdd].Z = pMesh[i].pInterleaved[j].sVertex.Z;
          ++currVertAdd;
        }

        for(j = 0; j < pMesh[i].nNumFaces * 3; j += 3) {
          // FRONT keeps the stored winding, and other values reverse each triangle.
          if(face == N3DModelFace.FRONT) {
            indiceList[currIndexAdd] = pMesh[i].sFaces.pUShort[j] + offset;
            indiceList[currIndexAdd + 1] = pMesh[i].sFaces.pUShort[j + 1] + offset;
            indiceList[currIndexAdd + 2] = pMesh[i].sFaces.pUShort[j + 2] + offset;
            currIndexAdd += 3;
          }
          else {
            indiceList[currIndexAdd] = pMesh[i].sFaces.pUShort[j + 2] + offset;
            indiceList[currIndexAdd + 1] = pMesh[i].sFaces.pUShort[j + 1] + offset;
            indiceList[currIndexAdd + 2] = pMesh[i].sFaces.pUShort[j] + offset;
            currIndexAdd += 3;
          }
        }
        // Each mesh's indices are shifted by the vertices before it, so with a 4-vertex mesh 0,
        // mesh 1's index 0 becomes 4.
        offset += pMesh[i].nNumVertex;
      }

      // Merges duplicates the same way as the single-node version. Because this pass runs across
      // meshes, a vertex shared by two meshes ends up as one entry.
      currVertAdd = numVert;
      
      // Clean Up the List
      // Iterate through all the vertices
      for(i = 0; i < numVert; ++i) {
        // Going through the rest of the list
        numBefore = VertInArray(vertexList[i], vertexList, i + 1, currVertAdd - i - 1);

        // Check to see if a vert sits in the list at an index bigger then current
        while(numBefore >= 0) {
          // change from numbefore to i value in "model indices", ie wherever numBefore was refered to in indices list refer to i now
          IndexUsesThisInstead(indiceList, numBefore, i);

          // move the indexes pointing to verts after numbefore out of the way by one, ie 13 becomes 12
          // because there is going to be one less vert, so the rest has to move down
          MoveAllIndexesDownByOne(indiceList, numBefore);

          // then go through deleting the repeat vert at numbefore, by shifting all the
          // verts after numbefore forward one, thereby making the vert at numbefore the
          // old one after it.
          RemoveThisVertexFromList(vertexList, numBefore);

          // decrement related counters
          --currVertAdd;

          // repeat until all repeats have been removed, numBefore will be -1 if
          // no repeat vert was found
          numBefore = VertInArray(vertexList[i], vertexList, i + 1, currVertAdd - i - 1);
        }
      }

      // shrink the vertexList
      Array.Resize(ref vertexList, currVertAdd);
     }
    #endregion
    
    /// <summary>
    /// Returns null if loading fails. It does not call InitImpl, so the caller must run InitImpl
    /// before any world-matrix query.
    /// </summary>
    public static N3DModel Create(string fileName) {
      N3DModel model = new N3DModel();
      if(model.ReadPODFile(fileName)) {
        return model;
      }
      return null;
    }
  }
}
