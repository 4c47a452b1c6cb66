// The host's part, which the Unity editor and player do for the real app: builds the scene with every
// field that the behaviours use, activates it, runs a frame, then reads typed commands, one a line,
// and runs a frame after each. The tests build the same scene through Build.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class Example
{
    /// <summary>
    /// Each frame advances game time by this many seconds. A "wait S" command runs (int)(S /
    /// FrameSeconds) frames, so "wait 0.01" runs none from its loop and only the one frame that
    /// Command always runs afterwards.
    /// </summary>
    public const float FrameSeconds = 1f / 30;
    private const string Usage =
        "commands: click Type.Method, press X Y, drag X Y, release, slider V, wait S, show";
    /// <summary>
    /// The order matters: indexes 0 to 4 are wired in Build to play, pause, loop, speedHalf and
    /// speedDouble, and Show uses the same index to name the lit buttons.
    /// </summary>
    private static readonly string[] ButtonNames = { "Play", "Pause", "Loop", "Slower", "Faster" };

    public DrawingManager drawing;
    public VideoLoader loader;
    public VideoControls controls;
    public RemoteConfigGate gate;
    public Transform linesParent;
    public VideoPlayer player;
    public Slider slider;
    public TMP_Text timeLabel;
    public Button[] buttons;
    public GameObject buttonBlock;
    public GameObject messengerBox;
    public TMP_Text messenger;
    public GameObject updatePanel;
    public TMP_Text updateText;

    /// <summary>
    /// These are the components that Click searches by type name; Build fills this, so Click only
    /// works on a scene built there.
    /// </summary>
    private MonoBehaviour[] behaviours;

    /// <summary>A new launch: the scene built inactive, its fields set, then activated, and one frame run.</summary>
    public static Example Build(string configUrl)
    {
        // Clears the behaviours, coroutines, video players, time scale, held mouse button and
        // cached prefs left by an earlier Build, so each Build starts like a new launch.
        PlayerLoop.Reset();
        Example scene = new Example();
        List<GameObject> shown = new List<GameObject>();
        // Every object is created inactive, so AddComponent runs no Awake or OnEnable before its
        // fields are set. Objects asked for as active are only collected here and activated
        // together at the end; the others stay hidden.
        GameObject Make(bool active)
        {
            GameObject created = new GameObject();
            created.SetActive(false);
            if (active)
                shown.Add(created);
            return created;
        }
        TMP_Text Text() => Make(true).AddComponent<TextMeshProUGUI>();
        Button MakeButton()
        {
            GameObject created = Make(true);
            Button button = created.AddComponent<Button>();
            button.image = created.AddComponent<Image>();
            return button;
        }

        Camera camera = Make(true).AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);
        // The stub camera maps screen pixels straight to world units. With this position and rect,
        // the draw area's corners run from (100,100) to (500,400) in mouse coordinates.
        RectTransform drawArea = Make(true).AddComponent<RectTransform>();
        drawArea.position = new Vector3(100, 100, 0);
        drawArea.rect = new Rect(0, 0, 400, 300);
        GameObject linePrefab = Make(true);
        linePrefab.AddComponent<LineRenderer>();
        scene.linesParent = Make(true).transform;

        scene.drawing = Make(true).AddComponent<DrawingManager>();
        scene.drawing.uiCamera = camera;
        scene.drawing.linePrefab = linePrefab;
        scene.drawing.drawArea = drawArea;
        scene.drawing.linesParent = scene.linesParent;

        scene.player = Make(true).AddComponent<VideoPlayer>();
        // ButtonBlock and the messenger box start hidden because Build never activates them;
        // Blocked and Show read their activeSelf.
        scene.buttonBlock = Make(false);
        scene.messengerBox = Make(false);
        scene.messenger = Text();
        scene.loader = Make(true).AddComponent<VideoLoader>();
        scene.loader.videoPlayer = scene.player;
        scene.loader.renderTexture = new RenderTexture();
        // Set writes private fields by name, so each string must match a non-public instance field
        // of the target exactly. Otherwise GetField gives null and SetValue throws.
        Set(scene.loader, "ButtonBlock", scene.buttonBlock);
        Set(scene.loader, "messenger", scene.messenger);
        // The field receives the Image component, while Show reads activeSelf from its GameObject.
        Set(scene.loader, "messengerBox", scene.messengerBox.AddComponent<Image>());

        // The name is ignored here; each button gets its own Image, whose color starts white, and
        // Show treats only white as unlit.
        scene.buttons = ButtonNames.Select(name => MakeButton()).ToArray();
        scene.slider = Make(true).AddComponent<Slider>();
        scene.timeLabel = Text();
        scene.controls = Make(true).AddComponent<VideoControls>();
        scene.controls.videoPlayer = scene.player;
        Set(scene.controls, "playButton", scene.buttons[0]);
        Set(scene.controls, "pauseButton", scene.buttons[1]);
        Set(scene.controls, "loopButton", scene.buttons[2]);
        Set(scene.controls, "speedHalf", scene.buttons[3]);
        Set(scene.controls, "speedDouble", scene.buttons[4]);
        Set(scene.controls, "timelineSlider", scene.slider);
        Set(scene.controls, "timeLabel", scene.timeLabel);

        scene.updatePanel = Make(false);
        scene.updateText = Text();
        scene.gate = Make(true).AddComponent<RemoteConfigGate>();
        // Without a URL argument, the gate keeps its field's own initial value.
        if (configUrl != null)
            Set(scene.gate, "configUrl", configUrl);
        Set(scene.gate, "updatePanel", scene.updatePanel);
        Set(scene.gate, "updateText", scene.updateText);

        scene.behaviours = new MonoBehaviour[] { scene.drawing, scene.loader, scene.controls, scene.gate };
        // Activation comes only after every field is set: SetActive runs Awake and then OnEnable
        // for each behaviour, in the order the objects were created.
        foreach (GameObject created in shown)
            created.SetActive(true);
        // This first frame runs Start and then Update of each active behaviour.
        PlayerLoop.RunFrame(FrameSeconds);
        return scene;
    }

    /// <summary>A serialized field set by name, as Unity's loader does.</summary>
    private static void Set(object target, string field, object value)
    {
        // Only non-public instance fields are looked up, so a public field of the same name would
        // not be found.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>Runs one typed command and then a frame; false once the program has ended.</summary>
    public bool Command(string line)
    {
        // Splitting on null splits on any whitespace, and dropping empty entries turns a blank
        // line into an empty array, which reaches the null case.
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "click":
                // A missing argument throws IndexOutOfRangeException and a non-number throws
                // FormatException; Main catches both and prints the usage text.
                Click(words[1]);
                break;
            case "press":
                // The position is set before the button, so the frame that sees the press edge
                // also sees the new point. That edge lasts until EndFrame at the end of the next
                // frame.
                Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
                Input.SetMouseButton(true);
                break;
            case "drag":
                Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
                break;
            case "release":
                Input.SetMouseButton(false);
                break;
            case "slider":
                // The slider counts as a non-gate control, so either panel blocks it. Setting
                // value clamps it to the slider's range and calls listeners only when the clamped
                // value changes.
                if (Blocked(false))
                    Console.WriteLine("blocked: slider");
                else
                    slider.value = Number(words[1]);
                break;
            case "wait":
                // Each frame also sleeps in real time, so worker-thread downloads can finish while
                // the frames run. If the program quits partway, false is returned at once.
                for (int frames = (int)(Number(words[1]) / FrameSeconds); frames > 0; frames--)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(FrameSeconds));
                    if (!PlayerLoop.RunFrame(FrameSeconds))
                        return false;
                }
                break;
            case "show":
                Console.Write(Show());
                break;
            default:
                Console.WriteLine(Usage);
                break;
        }
        // Every command, including an unknown or blank one, ends with one more frame.
        return PlayerLoop.RunFrame(FrameSeconds);
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same under any system locale.
    /// </summary>
    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    /// <summary>While the update panel is shown only RemoteConfigGate's buttons take clicks; while ButtonBlock is shown none do.</summary>
    private bool Blocked(bool gateButton) => buttonBlock.activeSelf || (updatePanel.activeSelf && !gateButton);

    /// <summary>A button press: calls that public method of the scene's component, as its onClick would.</summary>
    private void Click(string target)
    {
        // "VideoControls.Play" splits into the type name and the method name. A target without a
        // dot uses its one word as both.
        string[] parts = target.Split('.');
        MonoBehaviour behaviour = behaviours.FirstOrDefault(candidate => candidate.GetType().Name == parts[0]);
        // GetMethod with no binding flags finds only public methods, here with no parameters. If
        // no type name matches, behaviour is null, which leads to "no such button".
        MethodInfo method = behaviour?.GetType().GetMethod(parts.Last(), Type.EmptyTypes);
        if (method == null)
            Console.WriteLine("no such button: " + target);
        else if (Blocked(behaviour is RemoteConfigGate))
            Console.WriteLine("blocked: " + target);
        else
            method.Invoke(behaviour, null);
    }

    /// <summary>What the screen shows.</summary>
    public string Show()
    {
        StringBuilder screen = new StringBuilder();
        screen.AppendLine("lines: " + linesParent.childCount);
        for (int i = 0; i < linesParent.childCount; i++)
        {
            LineRenderer line = linesParent.GetChild(i).gameObject.GetComponent<LineRenderer>();
            screen.AppendLine($"  line {i + 1}: {line.startColor}, {line.positionCount} points");
        }
        screen.AppendLine("time label: " + timeLabel.text);
        screen.AppendLine($"timeline: {slider.minValue}..{slider.maxValue}, value {slider.value}");
        // A button counts as lit when its image color is anything other than white.
        screen.AppendLine("lit: " + string.Join(" ", ButtonNames.Where((name, i) => !buttons[i].image.color.Equals(Color.white))));
        screen.AppendLine($"playing: {player.isPlaying}, looping: {player.isLooping}, speed: {player.playbackSpeed}");
        screen.AppendLine("messenger: " + (messengerBox.activeSelf ? messenger.text : "hidden"));
        screen.AppendLine("ButtonBlock: " + (buttonBlock.activeSelf ? "shown" : "hidden"));
        screen.AppendLine("update panel: " + (updatePanel.activeSelf ? updateText.text : "hidden"));
        screen.AppendLine("time scale: " + Time.timeScale);
        return screen.ToString();
    }

    [STAThread]
    public static void Main(string[] args)
    {
        // The optional first argument is the remote config URL passed to Build.
        Example scene = Build(args.Length > 0 ? args[0] : null);
        Console.WriteLine(Usage);
        string line;
        // When input ends, ReadLine gives null: Quit is then set, and the one last frame destroys
        // every behaviour, running their OnDestroy. A Command that returns false skips this,
        // because the program has already quit.
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                if (!scene.Command(line))
                    return;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine(Usage);
            }
        }
        Application.Quit();
        PlayerLoop.RunFrame(FrameSeconds);
    }
}
