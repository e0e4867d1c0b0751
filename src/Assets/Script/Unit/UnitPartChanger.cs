/*
 * Swaps a unit's head, body and leg skinned meshes for instances of other prefabs, and restores
 * the originals. On first use it sorts the child renderers into three slots by name. replacePart
 * instantiates a prefab, binds its bones to this unit's skeleton and hides the original. resetPart
 * destroys the replacement and shows the original again.
 */
using UnityEngine;

[AddComponentMenu("unit/UnitPartChanger")]
public class UnitPartChanger : MonoBehaviour {
    static string[] partNames = new string[] {
        "head", "body", "leg" };
    public const int BODY_PART_COUNT = 3;

    SkinnedMeshRenderer[] initialSkins;
    SkinnedMeshRenderer[] replacingSkins;
    Transform backupParent;

    /// <summary>
    /// Returns the renderer in use for a part: the replacement if there is one, otherwise the
    /// original, which is null if no child name matched that part.
    /// </summary>
    public SkinnedMeshRenderer this[BodyPartEnum partId] {
        get {
            buildInitParts();
            return replacingSkins[(int)partId] != null ?
                replacingSkins[(int)partId] : initialSkins[(int)partId];
        }
    }
    void buildInitParts()
    {
        // The slots are built only once, so renderers added to the children later are never
        // sorted.
        if (initialSkins != null) {
            return;
        }
        initialSkins = new SkinnedMeshRenderer[BODY_PART_COUNT];
        replacingSkins = new SkinnedMeshRenderer[BODY_PART_COUNT];
        var childRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var renderer in childRenderers) {
            for (var i = 0; i < partNames.Length; ++i) {
                // A renderer takes the first part name it contains, checked in head, body, leg
                // order. A later renderer that matches the same part overwrites the earlier one.
                if (renderer.name.Contains(partNames[i])) {
                    initialSkins[i] = renderer;
                    break;
                }
            }
            // The parent of the first renderer found becomes the fallback parent for parts that
            // had no original renderer, and the unit itself is used if none has a parent.
            if (renderer.transform.parent != null && backupParent == null) {
                backupParent = renderer.transform.parent;
            }
        }
        if (backupParent == null) {
            backupParent = transform;
        }
    }
    public void replacePart(BodyPartEnum partId, SkinnedMeshRenderer partPrefab)
    {
        if (initialSkins == null) {
            buildInitParts();
        }
        // Replacing a part twice destroys the earlier replacement first, so only one replacement
        // per part is tracked.
        if (replacingSkins[(int)partId] != null) {
            Destroy(replacingSkins[(int)partId].gameObject);
            replacingSkins[(int)partId] = null;
        }
        var initialSkin = initialSkins[(int)partId];
        SkinnedMeshRenderer newSkin;
        if (initialSkin != null) {
            newSkin = Instantiate(partPrefab, initialSkin.transform.position,
                initialSkin.transform.rotation) as SkinnedMeshRenderer;
            newSkin.transform.parent = initialSkin.transform.parent;
            newSkin.gameObject.layer = initialSkin.gameObject.layer;
            newSkin.bones = Unit.FindMatchBones(partPrefab.bones, Unit.FindRootBone(transform));
            initialSkin.enabled = false;
        }
        else {
            // With no original to copy from, the prefab's local position and rotation are applied
            // relative to the fallback parent.
            newSkin = Instantiate(partPrefab, backupParent.TransformPoint(
                partPrefab.transform.localPosition),
                backupParent.rotation * partPrefab.transform.localRotation) as SkinnedMeshRenderer;
            newSkin.transform.parent = backupParent;
            newSkin.gameObject.layer = gameObject.layer;
            newSkin.bones = Unit.FindMatchBones(partPrefab.bones, Unit.FindRootBone(transform));
        }
        replacingSkins[(int)partId] = newSkin;
    }
    public void resetPart(BodyPartEnum partId)
    {
        // Does nothing when no replacement exists, including before the slots have been built.
        if (replacingSkins == null || replacingSkins[(int)partId] == null) {
            return;
        }
        Destroy(replacingSkins[(int)partId].gameObject);
        replacingSkins[(int)partId] = null;
        if (initialSkins[(int)partId] != null) {
            initialSkins[(int)partId].enabled = true;
        }
    }
}
