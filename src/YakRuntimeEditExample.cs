/*
 * Drives runtime hair editing from UI toggles and the mouse. Each switch method sets a tool mode,
 * a sign, a brush size and an intensity, and on first use starts a coroutine. That coroutine
 * freezes the animator and tells the manager to begin editing. While a mode is set, Update passes
 * the mouse ray, a frame-rate-scaled intensity and the press state to the manager each frame and
 * draws a brush marker. StopEditingAndPlayAnimation ends editing and resumes the animation.
 * Further methods swap the loaded asset and pick the paint color.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class YakRuntimeEditExample : MonoBehaviour
{
    [SerializeField] YakManager yakManager;
    [SerializeField] TextAsset[] yakAssetsToLoad;
    [SerializeField] GameObject loadingObjectsPanel;
    [SerializeField] Toggle openLoaderToggle;
    [SerializeField] GameObject colorSelector;
    [SerializeField] Color[] selectorColors;

    [SerializeField] Animator animatorToPause;


    [SerializeField] Mesh directionalBrush;
    [SerializeField] Material directionalBrushMat;

    /// <summary>
    /// Set when the pause coroutine starts and cleared on stop, so switching between tools does not
    /// restart it.
    /// </summary>
    bool editModeIsActive;
    /// <summary>
    /// Sign passed to EditHairs: Grow and Cut share mode 1 and differ only here, as do Drier and
    /// Straighten in mode 2.
    /// </summary>
    float shift = 1f;
    /// <summary>
    /// Base brush size; each tool scales it for the manager, but the drawn marker always uses this
    /// base value.
    /// </summary>
    float brushSize = 0.043f;
    [SerializeField] float brushIntensity;

    /// <summary>
    /// 0 means not editing, and Update does nothing until a switch sets a mode.
    /// </summary>
    int mode = 0;

    void Update()
    {
        if (mode > 0) 
        {
            // The last two EditHairs flags split a press into its first frame and its later held
            // frames, so a new stroke can be told from a continued one.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition); //mouse position for editing

            // Scale is 25*deltaTime clamped to 0.3..4, so a second of brushing does the same
            // from about 6 to 83 frames a second.
            yakManager.brushIntensity = brushIntensity * Mathf.Clamp(25f * Time.deltaTime, 0.3f, 4f); //intensity of editing based on frame rate to keep result consistant regradless of performance

            //modes: 1 - length, 2 - curliness, 3 - clumps, 4 - directional clumps, 5 - edit color, 6 - grab/brush
            yakManager.EditHairs(mode, ray, new Vector2(Input.mousePosition.x, Input.mousePosition.y), Camera.main, Input.GetMouseButtonDown(0), Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0), shift);
            

            // Mode 6 draws the marker at the hand brush position at 3.4 times the base size (about
            // 0.146); other modes use the directional brush position at 2.3 times (about 0.099).
            if(mode!= 6)
            Graphics.DrawMesh(directionalBrush, Matrix4x4.TRS(yakManager.directionalBrushPos, Quaternion.identity, 2.3f * brushSize * Vector3.one), directionalBrushMat, 0);
            else
            Graphics.DrawMesh(directionalBrush, Matrix4x4.TRS(yakManager.handBrushPos, Quaternion.identity, 3.4f * brushSize * Vector3.one), directionalBrushMat, 0);
        }

    }

    //load yak switch
    public void LoadSwitch(bool isOn)
    {
        loadingObjectsPanel.SetActive(isOn);
    }

    /// <summary>
    /// The index must be valid for yakAssetsToLoad; the new asset is assigned before ClearBuffers
    /// and Init run, so Init builds from it.
    /// </summary>
    public void LoadAnotherYakAsset(int assetNumber)
    {
        openLoaderToggle.isOn = false;
        loadingObjectsPanel.SetActive(false);
        
        yakManager.yakAsset = yakAssetsToLoad[assetNumber];
        yakManager.ClearBuffers();

        yakManager.Init();
    }

    //grow/cut yak switch

    public void GrowSwitch(bool isOn)
    {
        // A toggle turning off does nothing here; only turning on changes the tool.
        if (isOn)
        {
            if (!editModeIsActive)
            {
                StartCoroutine(PauseAnimatorAndStartEditing());
            }

            yakManager.brushSize = brushSize;
            brushIntensity = 0.7f;

            mode = 1;
            shift = 1f;
        }
    }

    public void CutSwitch(bool isOn)
    {
        if (isOn)
        {
            if (!editModeIsActive)
            {
                StartCoroutine(PauseAnimatorAndStartEditing());
            }
            
            yakManager.brushSize = brushSize;
            brushIntensity = 0.7f;

            mode = 1;
            shift = -1f;

        }
    }

    //dry/straighten yak switch

    public void DrierSwitch(bool isOn)
    {
        if (isOn)
        {
            if (!editModeIsActive)
            {
                StartCoroutine(PauseAnimatorAndStartEditing());
            }

            // Drier also sets the three dryer flags and points the directional brush along (1, 0,
            // 0); Straighten shares mode 2 but leaves these as they were.
            yakManager.editDryier0 = true;
            yakManager.editDryier1 = true;
            yakManager.editDryier2 = true;
            
            yakManager.brushSize = 1.3f * brushSize;
            yakManager.directionalBrushRot = -Vector3.left;

            brushIntensity = 0.4f;

            mode = 2;
            shift = 1f;
        }
    }

    public void StraightenSwitch(bool isOn)
    {
        if (isOn)
        {
            if (!editModeIsActive)
            {
                StartCoroutine(PauseAnimatorAndStartEditing());
            }
            
            yakManager.brushSize = 1.3f * brushSize;
            brushIntensity = 0.3f;

            mode = 2;
            shift = -1f;
        }
    }

    public void HandSwitch(bool isOn)
    {
        if (isOn)
        {
            if (!editModeIsActive)
            {
                StartCoroutine(PauseAnimatorAndStartEditing());
            }

            yakManager.brushSize = 2f * brushSize;
            brushIntensity = 0.5f;

            mode = 6;
            shift = 1f;
        }
    }

    public void ClumpSwitch(bool isOn)
    {
        if (isOn)
        {
            if (!editModeIsActive)
            {
                StartCoroutine(PauseAnimatorAndStartEditing());
            }

            yakManager.brushSize = 3f * brushSize;
            brushIntensity = 0.5f;

            mode = 3;
            shift = 1f;
        }
    }

    /// <summary>
    /// Unlike the other switches, this one also acts when turned off, by hiding the color selector.
    /// </summary>
    public void ColorSwitch(bool isOn)
    {

        colorSelector.SetActive(isOn);

        if (isOn)
        {
            if (!editModeIsActive)
            {
                StartCoroutine(PauseAnimatorAndStartEditing());
            }

            yakManager.brushSize = brushSize;
            yakManager.editColor0 = true;
            yakManager.editColor1 = true;
            yakManager.editColor2 = true;

            brushIntensity = 0.7f;
            mode = 5;
            shift = 1f;
        }
    }

    /// <summary>
    /// ColNumber must index both a selector child and selectorColors; all markers are hidden first
    /// so only the chosen swatch shows one, and the same color goes to all three edit colors.
    /// </summary>
    public void ChangeColor(int ColNumber)
    {
        for (int i = 0; i < colorSelector.transform.childCount; i++)
        {
            colorSelector.transform.GetChild(i).GetChild(0).gameObject.SetActive(false);
        }
        colorSelector.transform.GetChild(ColNumber).GetChild(0).gameObject.SetActive(true);
        yakManager.editColorIn0 = selectorColors[ColNumber];
        yakManager.editColorIn1 = selectorColors[ColNumber];
        yakManager.editColorIn2 = selectorColors[ColNumber];

    }

    /// <summary>
    /// Plays the Still state and waits two end-of-frames before EditorStartEditHairs; the caller
    /// has already set the mode, so Update may call EditHairs during those frames.
    /// </summary>
    IEnumerator PauseAnimatorAndStartEditing()
    {
        editModeIsActive = true;
        animatorToPause.Play("Still", 0);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yakManager.EditorStartEditHairs();
    }

    /// <summary>
    /// Setting mode to 0 stops editing and marker drawing in Update, and the next switch turned on
    /// runs the pause coroutine again.
    /// </summary>
    public void StopEditingAndPlayAnimation()
    {
        editModeIsActive = false;
        yakManager.EditorStopEditHairsAndSave(false);
        mode = 0;
        animatorToPause.Play("Dancing", 0);
    }
}
