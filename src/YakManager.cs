/*
 * Holds a yak's hairs, parsed from JSON text, and changes them under a brush that follows the
 * mouse ray. Init parses the asset; EditHairs does nothing until EditorStartEditHairs has run.
 * EditorStopEditHairsAndSave ends editing and can write the current hairs into a new asset for the
 * next Init. Each EditHairs call first places the brush beside the root nearest the ray. While the
 * mouse is pressed it then changes every hair within brushSize of that point, falling off linearly
 * toward the edge, or grabs those hairs so they can be dragged.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class YakHair
{
    public Vector3 root;
    public float length;
    public float clump;
    public Vector3 offset;
    // Parts: 0 root, 1 middle, 2 tip.
    public float[] curl = new float[3];
    /// <summary>
    /// One colour per part, indexed like curl.
    /// </summary>
    public Color[] color = new Color[3];
}

/// <summary>
/// Unity's JsonUtility cannot read a bare top-level list, so the JSON is an object whose hairs
/// field holds the array.
/// </summary>
[System.Serializable]
public class YakHairListWrapper
{
    public List<YakHair> hairs;
}

public class YakManager : MonoBehaviour
{
    // Change of a hair at the brush's centre per frame for a brush intensity of 1.
    const float editStep = 0.01f;

    public TextAsset yakAsset;
    public List<YakHair> hairs;

    public float brushSize;
    public float brushIntensity;
    public Vector3 directionalBrushPos;
    public Vector3 handBrushPos;
    public Vector3 directionalBrushRot;

    public bool editDryier0 = true;
    public bool editDryier1 = true;
    public bool editDryier2 = true;
    public bool editColor0 = true;
    public bool editColor1 = true;
    public bool editColor2 = true;
    public Color editColorIn0;
    public Color editColorIn1;
    public Color editColorIn2;

    /// <summary>
    /// editing gates every EditHairs call; heldHairs are the hairs grabbed in mode 6, and
    /// grabDistance is how far along the ray they were grabbed.
    /// </summary>
    bool editing;
    readonly List<YakHair> heldHairs = new List<YakHair>();
    float grabDistance;

    void Start()
    {
        Init();
    }

    public void Init()
    {
        // Replaces the list with a fresh parse, so edits not saved through
        // EditorStopEditHairsAndSave(true) are lost.
        hairs = JsonUtility.FromJson<YakHairListWrapper>(yakAsset.text).hairs;
    }

    public void ClearBuffers()
    {
        // With hairs null, every EditHairs call returns at once until Init runs again.
        hairs = null;
        heldHairs.Clear();
    }

    public void EditorStartEditHairs()
    {
        editing = true;
    }

    public void EditorStopEditHairsAndSave(bool save)
    {
        editing = false;
        heldHairs.Clear();
        if (save)
        {
            yakAsset = new TextAsset(JsonUtility.ToJson(new YakHairListWrapper { hairs = hairs }));
        }
    }

    public void EditHairs(int mode, Ray ray, Vector2 mousePos, Camera cam, bool mouseDown, bool mouseHeld, float shift)
    {
        if (!editing || hairs == null) return;

        if (!mouseHeld)
        {
            heldHairs.Clear();
        }
        else if (mode == 6 && heldHairs.Count > 0)
        {
            // Dragging keeps the hand grabDistance along the new ray and moves each held hair by
            // the hand's change: a hand going from x 1.0 to 1.2 adds 0.2 to every held offset.x.
            // It returns before the brush is moved.
            Vector3 hand = ray.GetPoint(grabDistance);
            foreach (YakHair hair in heldHairs)
            {
                hair.offset += hand - handBrushPos;
            }
            handBrushPos = hand;
            return;
        }

        // The brush sits on the ray beside the nearest root; with none in reach nothing changes.
        float nearestDistance = brushSize;
        float brushDistance = -1f;
        foreach (YakHair hair in hairs)
        {
            // along is the root's depth along the normalized ray and distance its gap from the
            // ray; roots at or behind the origin are skipped, and on equal distance the later hair
            // wins.
            float along = Vector3.Dot(hair.root - ray.origin, ray.direction);
            float distance = Vector3.Distance(hair.root, ray.GetPoint(along));
            if (along > 0f && distance <= nearestDistance)
            {
                nearestDistance = distance;
                brushDistance = along;
            }
        }
        if (brushDistance < 0f) return;

        directionalBrushPos = ray.GetPoint(brushDistance);
        // Without a press only the brush position updates, so hovering never changes hairs.
        if (!mouseDown && !mouseHeld) return;

        if (mode == 6 && mouseDown)
        {
            // A fresh press in mode 6 records the grab depth and the hand's start point for the
            // drag branch above.
            grabDistance = brushDistance;
            handBrushPos = directionalBrushPos;
        }

        bool[] dry = { editDryier0, editDryier1, editDryier2 };
        bool[] paint = { editColor0, editColor1, editColor2 };
        Color[] paintColor = { editColorIn0, editColorIn1, editColorIn2 };
        foreach (YakHair hair in hairs)
        {
            // falloff is 1 at the brush centre and 0 at brushSize: with brushSize 1, a root 0.25
            // away gives 0.75, and brushIntensity 2 then gives a step of 0.015. Roots exactly at
            // the edge still count.
            float falloff = 1f - Vector3.Distance(hair.root, directionalBrushPos) / brushSize;
            if (falloff < 0f) continue;

            // No Time.deltaTime enters here, so any per-second rate has to come in through
            // brushIntensity or shift.
            float step = editStep * brushIntensity * falloff;
            switch (mode)
            {
                case 1:
                    // The sign and size of shift set the direction, so a negative shift cuts;
                    // length stops at 0, and curl and clump stay within 0 to 1, with curl changed
                    // only for parts whose flag is on.
                    hair.length = Mathf.Max(hair.length + shift * step, 0f);
                    break;
                case 2:
                    for (int i = 0; i < 3; i++)
                    {
                        if (dry[i]) hair.curl[i] = Mathf.Clamp01(hair.curl[i] + shift * step);
                    }
                    break;
                case 3:
                    hair.clump = Mathf.Clamp01(hair.clump + shift * step);
                    break;
                case 4:
                    // Mode 4 ignores shift and moves along directionalBrushRot as given, without
                    // normalizing it.
                    hair.offset += step * directionalBrushRot;
                    break;
                case 5:
                    for (int i = 0; i < 3; i++)
                    {
                        // Each frame moves a part the fraction step of the way to its target, so
                        // the colour nears it without overshooting.
                        if (paint[i]) hair.color[i] = Color.Lerp(hair.color[i], paintColor[i], step);
                    }
                    break;
                case 6:
                    // Only the press frame grabs; later held frames take the drag branch while any
                    // hair is held.
                    if (mouseDown) heldHairs.Add(hair);
                    break;
            }
        }
    }
}
