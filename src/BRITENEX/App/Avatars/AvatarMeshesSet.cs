/*
 * Asset, created from the Avatar menu, listing the interchangeable mesh and texture pairs for each
 * customizable avatar slot. AvatarRandomizer picks one entry per slot and skips any slot whose
 * array is empty.
 */
using System;
using UnityEngine;

namespace BRITENEX.App.Avatars
{
    [Serializable]
    [CreateAssetMenu(fileName = "NewAvatarSet", menuName = "Avatar/Avatar Set", order = 1)]
    public class AvatarMeshesSet : ScriptableObject
    {
        /// <summary>
        /// The texture is assigned as the main texture of the renderer that receives the mesh.
        /// </summary>
        [Serializable]
        public struct MeshWithTexture
        {
            public Mesh Mesh;
            public Texture2D Texture;
        }

        [Header("Customizable Meshes")]
        [SerializeField] public MeshWithTexture[] TorsoMeshes;
        [SerializeField] public MeshWithTexture[] BeardMeshes;
        [SerializeField] public MeshWithTexture[] EarRingsMeshes;
        [SerializeField] public MeshWithTexture[] HairMeshes;
        [SerializeField] public MeshWithTexture[] HeadsetMeshes;
        [SerializeField] public MeshWithTexture[] NoseRingMeshes;
        [SerializeField] public MeshWithTexture[] NeckLaceMeshes;
    }
}
