/*
 * Gives an avatar a random look by swapping the mesh and texture on named child nodes and tinting
 * them from colour palettes. Randomize finds each slot's node by path under this object,
 * RandomizeMesh picks a mesh for it, and RandomizeColor writes a palette's two colours into a
 * per-renderer property block, which Randomize sometimes reuses so parts match. It runs once in
 * Awake without a seed, drawing from Unity's shared random state; ClearPropertyBlocks undoes only
 * the colour overrides.
 */
using UnityEngine;
using App;

namespace BRITENEX.App.Avatars
{
public class AvatarRandomizer : MonoBehaviour
{
    [SerializeField] ColorDuoPalette _colorPaletteCloth;
    [SerializeField] ColorDuoPalette _colorPaletteHair;
    [SerializeField] ColorDuoPalette _colorPaletteSkin;
    [SerializeField] AvatarMeshesSet _meshesSet;

    private string SHADER_PROPERTY_TINT = "_Tint";
    private string SHADER_PROPERTY_RIM = "_Rim";

    /// <summary>
    /// These paths are relative to this object and go to transform.Find, so they must match the
    /// prefab hierarchy exactly; a missing node makes that slot a no-op.
    /// </summary>
    private string NODE_NAME_HEADSET = "Avatar/Body/PolyAv/HeadSet";
    private string NODE_NAME_HAIR = "Avatar/Body/PolyAv/Hair";
    private string NODE_NAME_BEARD = "Avatar/Body/PolyAv/Beard";
    private string NODE_NAME_EARRINGS = "Avatar/Body/PolyAv/EarRings";
    private string NODE_NAME_NOSERING = "Avatar/Body/PolyAv/NoseRing";
    private string NODE_NAME_TORSO = "Avatar/Body/PolyAv/Top/Chest";
    private string NODE_NAME_NECKLACE = "Avatar/Body/PolyAv/NeckLace";
    private string NODE_NAME_HEAD = "Avatar/Body/PolyAv/Head";


    void Awake()
    {
        Randomize();
    }

    public void Randomize(int seed = 0)
    {
        // Only the mesh set and the cloth and hair palettes are checked here; the skin palette is
        // used for the head at the end.
        if (!_meshesSet || !_colorPaletteCloth || !_colorPaletteHair) return;

        // Init RNG.
        if (seed != 0)
        {
            // A seed of 0 skips reseeding, so results follow whatever state earlier code left in
            // the global generator.
            Random.InitState(seed);
        }

        // Randomize Meshes and Materials.
        Renderer skMesh;

        // Every mesh and colour pick below draws from the random sequence in order, so reordering
        // the slots changes the look a given seed produces. For the torso, the block drawn for the
        // chest is then set on every SkinnedMeshRenderer under the chest's parent, so all clothing
        // parts there share one cloth colour.
        if(_meshesSet.TorsoMeshes.Length > 0)
        {
            skMesh = RandomizeMesh(NODE_NAME_TORSO, _meshesSet.TorsoMeshes);
            var propertyBlock = RandomizeColor(skMesh, _colorPaletteCloth);
            var tTorso = transform.Find(NODE_NAME_TORSO);
            if (tTorso)
            {
                var skinMeshes = tTorso.parent.GetComponentsInChildren<SkinnedMeshRenderer>();
                foreach (SkinnedMeshRenderer toApply in skinMeshes)
                {
                    toApply.SetPropertyBlock(propertyBlock);
                }
            }
        }

        // The beard's colour block is kept for the hair below. When a beard node exists the hair
        // gets the same colour; otherwise the hair draws its own from the hair palette.
        MaterialPropertyBlock propertyBlockToApply = null;
        if (_meshesSet.BeardMeshes.Length > 0)
        {
            skMesh = RandomizeMesh(NODE_NAME_BEARD, _meshesSet.BeardMeshes);
            propertyBlockToApply = RandomizeColor(skMesh, _colorPaletteHair);
        }

        if (_meshesSet.HairMeshes.Length > 0)
        {
            skMesh = RandomizeMesh(NODE_NAME_HAIR, _meshesSet.HairMeshes);

            var tHair = transform.Find(NODE_NAME_HAIR);
            if (propertyBlockToApply != null && tHair != null)
            {
                // The shared block goes onto the first Renderer that GetComponent finds on the
                // hair node.
                tHair.GetComponent<Renderer>().SetPropertyBlock(propertyBlockToApply);
            }
            else
            {
                RandomizeColor(skMesh, _colorPaletteHair);
            }
        }

        // Earrings, headset, nose ring and necklace each draw an independent colour from the cloth
        // palette.
        if (_meshesSet.EarRingsMeshes.Length > 0)
        {
            skMesh = RandomizeMesh(NODE_NAME_EARRINGS, _meshesSet.EarRingsMeshes);
            RandomizeColor(skMesh, _colorPaletteCloth);
        }
        
        if (_meshesSet.HeadsetMeshes.Length > 0)
        {
            skMesh = RandomizeMesh(NODE_NAME_HEADSET, _meshesSet.HeadsetMeshes);
            RandomizeColor(skMesh, _colorPaletteCloth);
        }

        if (_meshesSet.NoseRingMeshes.Length > 0)
        {
            skMesh = RandomizeMesh(NODE_NAME_NOSERING, _meshesSet.NoseRingMeshes);
            RandomizeColor(skMesh, _colorPaletteCloth);
        }

        if (_meshesSet.NeckLaceMeshes.Length > 0)
        {
            skMesh = RandomizeMesh(NODE_NAME_NECKLACE, _meshesSet.NeckLaceMeshes);
            RandomizeColor(skMesh, _colorPaletteCloth);
        }

        // Skin tone comes last, and only for a head with a SkinnedMeshRenderer; the head mesh
        // itself is never swapped.
        var tHead = transform.Find(NODE_NAME_HEAD);
        if (tHead != null)
        {
            var skHeadMesh = tHead.GetComponent<SkinnedMeshRenderer>();
            RandomizeColor(skHeadMesh, _colorPaletteSkin);
        }
    }

    /// <summary>
    /// Passing null removes each renderer's override block, so the material colours show again;
    /// swapped meshes and textures stay.
    /// </summary>
    public void ClearPropertyBlocks()
    {
        var meshes = GetComponentsInChildren<Renderer>();
        foreach(Renderer r in meshes)
        {
            r.SetPropertyBlock(null);
        }
    }

    /// <summary>
    /// Returns the renderer that received the new mesh, or null when the node or a usable mesh
    /// component is missing. Skinned renderers are preferred; otherwise a MeshFilter with its
    /// MeshRenderer is used.
    /// </summary>
    private Renderer RandomizeMesh(string nodeName, AvatarMeshesSet.MeshWithTexture[] meshes)
    {
        var transformNode = transform.Find(nodeName);
        if (!transformNode) return null;

        SkinnedMeshRenderer skMesh = transformNode.GetComponent<SkinnedMeshRenderer>();

        if (skMesh == null)
        {
            var meshFilter = transformNode.GetComponent<MeshFilter>();
            if (!meshFilter) return null;

            var meshRend = transformNode.GetComponent<MeshRenderer>();

            // Randomize.
            int index = Random.Range(0, meshes.Length);
            // Random.Range with int bounds excludes the upper bound, so with three meshes the
            // index is 0, 1 or 2; callers only get here with a non-empty array.
            meshFilter.mesh = meshes[index].Mesh;
            // Reading .material gives this renderer its own material instance, so the texture
            // change does not reach other renderers sharing the material.
            meshRend.material.mainTexture = meshes[index].Texture;
            return meshRend;
        }

        if (!skMesh) return null;

        // Randomize.
        int indexSkinned = Random.Range(0, meshes.Length);
        // The skinned path assigns the asset mesh through sharedMesh.
        skMesh.sharedMesh = meshes[indexSkinned].Mesh;
        skMesh.material.mainTexture = meshes[indexSkinned].Texture;

        return skMesh;
    }

    /// <summary>
    /// Reads the renderer's current block first so its other overrides survive, then sets _Tint and
    /// _Rim from one palette entry's ColorA and ColorB and returns the block for reuse. A null
    /// renderer returns null.
    /// </summary>
    private MaterialPropertyBlock RandomizeColor(Renderer skMesh, ColorDuoPalette colorPalette)
    {
        if (!skMesh) return null;

        // Randomize.
        int paletteIndex = Random.Range(0, colorPalette.Palette.Length);
        MaterialPropertyBlock props = new MaterialPropertyBlock();
        skMesh.GetPropertyBlock(props);
        props.SetColor(SHADER_PROPERTY_TINT, colorPalette.Palette[paletteIndex].ColorA);
        props.SetColor(SHADER_PROPERTY_RIM, colorPalette.Palette[paletteIndex].ColorB);
        skMesh.SetPropertyBlock(props);

        return props;
    }
}
}
