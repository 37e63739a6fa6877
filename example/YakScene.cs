/*
 * Runs the yak-editing scripts without the Unity player, on the engine classes under stubs. The
 * constructor builds a camera, the yak with its manager and animator, the editor, a three-swatch
 * colour selector and a spinning object. It fills the editor's private fields by reflection and
 * then sends Start to each listed component in order. Run reads one text command and does one of
 * three things: it sets the static Input state, it steps frames by sending Update, or it forwards
 * the command by name to the editor. Only show and sort return text; every other command returns
 * an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

// Plays the Unity player's part: builds the scene once, then turns each command into frames,
// mouse or UI calls.
public class YakScene
{
    public readonly YakManager yakManager;
    public readonly Animator animator;
    public readonly GameObject loadingObjectsPanel = new GameObject();
    public readonly Toggle openLoaderToggle = new GameObject().AddComponent<Toggle>();
    public readonly GameObject colorSelector = new GameObject();
    readonly YakRuntimeEditExample editor = new GameObject().AddComponent<YakRuntimeEditExample>();
    readonly GameObject spinning = new GameObject();
    /// <summary>
    /// Components that get Start and every frame's Update, in this order: camera, manager, editor,
    /// rotator.
    /// </summary>
    readonly List<Component> objects = new List<Component>();

    public YakScene()
    {
        // The camera comes first because its constructor makes it Camera.main, so that is set
        // before any Start runs.
        objects.Add(new GameObject().AddComponent<Camera>());
        // Both assets are read once here; the manager starts on the first, and the editor gets the
        // whole array, indexed by the number sent with LoadAnotherYakAsset.
        TextAsset[] yakAssets = { Load("Yak1.json"), Load("Yak2.json") };
        GameObject yak = new GameObject();
        yakManager = yak.AddComponent<YakManager>();
        yakManager.yakAsset = yakAssets[0];
        // The animator shares the manager's GameObject, so a message sent to either component
        // reaches both.
        animator = yak.AddComponent<Animator>();
        objects.Add(yakManager);

        Color[] selectorColors = { new Color(1f, 0f, 0f), new Color(0f, 1f, 0f), new Color(0f, 0f, 1f) };
        // Each swatch gets exactly one child, its check mark; only swatch 0's mark starts active,
        // and Show reads the marks back by swatch index.
        for (int i = 0; i < selectorColors.Length; i++)
        {
            GameObject swatch = new GameObject();
            GameObject checkMark = new GameObject();
            swatch.transform.SetParent(colorSelector.transform);
            checkMark.transform.SetParent(swatch.transform);
            checkMark.SetActive(i == 0);
        }
        colorSelector.SetActive(false);
        loadingObjectsPanel.SetActive(false);

        // The editor's references are filled before any Start is sent, so its Start already sees
        // them.
        Set(editor, "yakManager", yakManager);
        Set(editor, "yakAssetsToLoad", yakAssets);
        Set(editor, "loadingObjectsPanel", loadingObjectsPanel);
        Set(editor, "openLoaderToggle", openLoaderToggle);
        Set(editor, "colorSelector", colorSelector);
        Set(editor, "selectorColors", selectorColors);
        Set(editor, "animatorToPause", animator);
        Set(editor, "directionalBrush", new Mesh());
        Set(editor, "directionalBrushMat", new Material());
        objects.Add(editor);

        ObjectRotationController rotator = spinning.AddComponent<ObjectRotationController>();
        Set(rotator, "transform", spinning.transform);
        Set(rotator, "mult", 2f);
        objects.Add(rotator);

        // Start goes out in list order, so the manager has parsed its hairs before the editor's
        // Start runs.
        foreach (Component component in objects)
        {
            component.SendMessage("Start");
        }
    }

    public float rotation => spinning.transform.localEulerAngles.z;

    public string Run(string line)
    {
        // Runs of spaces are dropped, so a blank line gives no words and FirstOrDefault gives
        // null.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "mouse":
                // Screen pixels: the camera is 800 by 600, so mouse 400 300 is its centre and aims
                // straight along +z.
                Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0f);
                break;
            case "press":
                // press sets both flags: the first frame afterwards sees a fresh press, and later
                // frames see only a held button.
                Input.mouseButton = true;
                Input.mouseButtonDown = true;
                break;
            case "release":
                Input.mouseButton = false;
                Input.mouseButtonDown = false;
                break;
            case "frames":
                // A count of 0 or less runs no frame; after each frame the down flag is cleared,
                // so press then frames 30 gives mouseButtonDown true in frame 1 only, while all 30
                // see the button held.
                for (int i = int.Parse(words[1]); i > 0; i--)
                {
                    foreach (Component component in objects)
                    {
                        component.SendMessage("Update");
                    }
                    Input.mouseButtonDown = false;
                }
                break;
            case "click":
                // The down flag stays set through the next frame's Update calls and is cleared
                // after it.
                Input.mouseButtonDown = true;
                spinning.transform.SendMessage("OnMouseOver");
                break;
            case "show":
                return Show();
            case "sort":
                return Sort(int.Parse(words[1]));
            default:
                // The second word becomes a bool if it reads true or false, else an int, and
                // int.Parse throws on any other word; with one word the method gets null.
                // GrowSwitch true passes true, ChangeColor 2 passes 2.
                object argument = words.Length < 2 ? null : bool.TryParse(words[1], out bool isOn) ? isOn : int.Parse(words[1]);
                editor.SendMessage(words[0], argument);
                break;
        }
        return "";
    }

    string Show()
    {
        StringBuilder text = new StringBuilder();
        for (int i = 0; i < yakManager.hairs.Count; i++)
        {
            YakHair hair = yakManager.hairs[i];
            text.AppendLine($"hair {i}: length {hair.length:F3}, curl {string.Join("/", hair.curl)}, clump {hair.clump:F3}, offset {hair.offset}, color {string.Join(" ", hair.color)}");
        }
        Transform swatches = colorSelector.transform;
        // Indices of swatches whose first child, the check mark, is active; in the starting state
        // this is just 0.
        IEnumerable<int> checkMarks = Enumerable.Range(0, swatches.childCount).Where(i => swatches.GetChild(i).GetChild(0).gameObject.activeSelf);
        text.AppendLine($"brush {yakManager.directionalBrushPos}, hand {yakManager.handBrushPos}, animator {animator.state}, loader shown {loadingObjectsPanel.activeSelf}, check mark {string.Join(",", checkMarks)}, rotation {rotation:F2}");
        return text.ToString();
    }

    static string Sort(int count)
    {
        using YakBitonicSort sort = new YakBitonicSort(count, new ComputeShader(Load("YakBitonicSort.compute").text));
        // Two buffers of count elements, 16 bytes each; the using declaration disposes the sort
        // when the method returns.
        sort.Sort(new ComputeBuffer(count, 16), new ComputeBuffer(count, 16), default);
        return $"{sort.NumElements} slots for {sort.MIN_ELEMENTS}..{sort.MAX_ELEMENTS} elements\n";
    }

    /// <summary>
    /// Reads beside the running program, not the working directory, so Yak1.json, Yak2.json and
    /// YakBitonicSort.compute must be in the output folder.
    /// </summary>
    public static TextAsset Load(string file) => new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file)));

    static void Set(object target, string field, object value)
    {
        // Only non-public instance fields found on the runtime type match; a wrong name makes
        // GetField return null and SetValue then throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
