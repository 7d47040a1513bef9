/*
 * Hosts the GalmeVex scripts in a console program: the constructor stores the catalogue address in
 * the app config, builds a fixed scene of UI objects and managers, and runs frames until the
 * startup coroutines end. Main then reads one command a line from standard input. Execute acts on
 * each command through reflection on LoadManager, button clicks, key presses or tilt, and then
 * ticks the frame loop again until no coroutine is left running. The roots list is the state these
 * share: Add fills it while the scene is built, and Click and show walk it depth first, skipping
 * inactive objects and everything under them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using GalmeVex;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the engine's and the Android app's part for the scripts: builds the scene that the engine would
/// load, runs the frame loop, and turns each command line into the app's messages, touches, keys and
/// tilt.
/// </summary>
public class Player
{
    /// <summary>
    /// Seconds a frame stands for.
    /// </summary>
    public const float FrameTime = 1f / 60;

    /// <summary>
    /// Parentless objects made by Add, in creation order. Click and show start only from these, so
    /// an object outside every root's hierarchy is never printed or clicked.
    /// </summary>
    private readonly List<GameObject> roots = new List<GameObject>();

    public Player(string catalogueUrl)
    {
        // The address is stored before Init is called, and the scene is built before the first
        // tick, so the managers' first frame runs on a complete scene.
        AppConfigManager.UrlPullPaperList = catalogueUrl;
        AppConfigManager.Init();
        BuildScene();
        RunFrames();
    }

    public LoadManager LoadManager { get; private set; }

    public PanelDEMO PanelDEMO { get; private set; }

    public Transform Spinner { get; private set; }

    /// <summary>
    /// dotnet run --project player -- &lt;catalogue address&gt;, then one command a line.
    /// </summary>
    public static void Main(string[] args)
    {
        // args[0] must be given: with no argument this throws IndexOutOfRangeException before any
        // command is read.
        Player player = new Player(args[0]);
        string line;
        // Reads until end of input, so a piped file of commands runs through and the program then
        // ends.
        while ((line = Console.ReadLine()) != null)
        {
            player.Execute(line);
        }
    }

    /// <summary>
    /// Carries out one command, then runs frames until the web requests that it started have answered.
    /// </summary>
    public void Execute(string line)
    {
        // Blank lines do nothing. Because words are split on spaces, an argument can't hold a
        // space, but repeated spaces between words are harmless.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }

        // A parse failure, a missing word (IndexOutOfRangeException) or an exception thrown by the
        // command prints one Error line, and frames still run afterwards.
        try
        {
            switch (words[0])
            {
                case "send":
                    // GetMethod finds a public method by name. An overloaded name throws
                    // AmbiguousMatchException, and an unknown one gives null, so the Invoke below
                    // throws.
                    MethodInfo method = typeof(LoadManager).GetMethod(words[1]);
                    // At most one argument is passed, and it is always a string, so only methods
                    // with no parameter or one string parameter can be called. DoNotWrapExceptions
                    // lets the method's own exception reach the catch instead of a
                    // TargetInvocationException.
                    object value = method.Invoke(LoadManager, BindingFlags.DoNotWrapExceptions, null,
                        words.Length > 2 ? new object[] { words[2] } : null, null);
                    if (method.ReturnType != typeof(void))
                    {
                        // e.g. "send Foo x" on a method that returns true prints "Foo returned
                        // True".
                        Console.WriteLine(words[1] + " returned " + value);
                    }

                    break;
                case "click":
                    Click(words[1]);
                    break;
                case "key":
                    // Enum.Parse is case-sensitive, so "key Escape" works and "key escape" ends in
                    // the Error line.
                    Input.PressKey(Enum.Parse<KeyCode>(words[1]));
                    break;
                case "tilt":
                    // The invariant culture makes "0.5" read the same in any locale. Only x and y
                    // come from the command, and z is 0.
                    Input.acceleration = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture),
                        float.Parse(words[2], CultureInfo.InvariantCulture), 0);
                    break;
                case "wait":
                    // The limit is parsed again on each pass, and steps of 1/60 s are added until
                    // they reach it. For "wait 0.04", the times 0, 0.017 and 0.033 are below 0.04,
                    // so 3 frames run. A limit of 0 or less runs none. Unlike RunFrames, this loop
                    // doesn't sleep between frames.
                    for (float time = 0; time < float.Parse(words[1], CultureInfo.InvariantCulture); time += FrameTime)
                    {
                        FrameLoop.Tick(FrameTime);
                    }

                    break;
                case "show":
                    // show returns before RunFrames, so printing never advances the scene.
                    roots.ForEach(root => Visit(root.transform, "", Show));
                    return;
                // An unknown command also returns early and runs no frames.
                default:
                    Console.WriteLine("Commands: send, click, key, tilt, wait, show");
                    return;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Error: " + e.Message);
        }

        // Runs even after an error, so coroutines that a failed command started still finish
        // before the next line is read.
        RunFrames();
    }

    private void RunFrames()
    {
        // The do-while runs at least one frame, so every command that gets here is followed by one
        // Update pass even when it starts no coroutine.
        do
        {
            FrameLoop.Tick(FrameTime);
            // The 1 ms sleep gives web requests on pool threads time to answer. A coroutine that
            // keeps yielding keeps this loop going.
            Thread.Sleep(1);
        }
        while (FrameLoop.RunningCoroutines > 0);
    }

    /// <summary>
    /// A touch on the active, enabled button of that name.
    /// </summary>
    private void Click(string name)
    {
        // Every active match is visited and the last one in depth-first order wins. A button under
        // an inactive parent is never found, because Visit skips that whole subtree.
        Button button = null;
        roots.ForEach(root => Visit(root.transform, "", (transform, indent) =>
        {
            Button found = transform.GetComponent<Button>();
            if (transform.name == name && found != null && found.enabled)
            {
                button = found;
            }
        }));
        if (button == null)
        {
            Console.WriteLine("No active button " + name);
            return;
        }

        // Coroutines that the listeners start are driven by the RunFrames that Execute calls after
        // Click returns.
        button.onClick.Invoke();
    }

    /// <summary>
    /// Calls action on each active object from transform down, with an indent of two spaces a level.
    /// </summary>
    private static void Visit(Transform transform, string indent, Action<Transform, string> action)
    {
        // activeSelf is enough here because the walk stops at the first inactive object, so
        // nothing below it is reached.
        if (!transform.gameObject.activeSelf)
        {
            return;
        }

        action(transform, indent);
        for (int i = 0; i < transform.childCount; i++)
        {
            Visit(transform.GetChild(i), indent + "  ", action);
        }
    }

    /// <summary>
    /// Prints one active object as the screen would show it.
    /// </summary>
    private static void Show(Transform transform, string indent)
    {
        string line = indent + transform.name + " at " + transform.localPosition;
        // A sizeDelta of (0, 0) is left out of the line.
        if (transform is RectTransform rect && (rect.sizeDelta.x != 0 || rect.sizeDelta.y != 0))
        {
            line += " size " + rect.sizeDelta;
        }

        // A RawImage's texture takes precedence over an Image's sprite. The null-conditional
        // operators give null when the component, the sprite or the texture is missing.
        Texture2D texture = transform.GetComponent<RawImage>()?.texture ?? transform.GetComponent<Image>()?.sprite?.texture;
        if (texture != null)
        {
            line += $" texture {texture.width}x{texture.height}";
        }

        Text text = transform.GetComponent<Text>();
        if (text != null)
        {
            line += " text \"" + text.text + "\"";
        }

        // w is 1 for the identity rotation (0, 0, 0, 1), so any turn is printed. e.g.
        // AngleAxis(360, forward) gives w = -1 and still prints.
        if (transform.localRotation.w != 1)
        {
            line += " rotation " + transform.localRotation;
        }

        Console.WriteLine(line);
    }

    /// <summary>
    /// The scene that the engine would load, with the fields that the editor would set.
    /// </summary>
    private void BuildScene()
    {
        // The two prefabs are registered under Resources paths but are not added to roots, so show
        // and Click never reach them. Their Text child is given select.transform as its parent, so
        // it isn't a root either.
        GameObject rawImage = new GameObject("PrefabRawImage", typeof(RectTransform), typeof(RawImage));
        Resources.Register("Prefabs/PrefabRawImage", rawImage);
        GameObject select = new GameObject("BtnWallPaperSelect", typeof(RectTransform));
        Resources.Register("Prefabs/BtnWallPaperSelect", select);
        select.AddComponent<Image>();
        select.AddComponent<BtnWallPaperSelect>();
        Add("Text", select.transform, typeof(Text));

        // Canvas and Managers are the only roots, and every other scene object hangs under Canvas.
        GameObject canvas = Add("Canvas", null);
        Transform imgParent = Add("ImgParent", canvas.transform).transform;
        GameObject loadingPanel = Add("LoadingPanel", canvas.transform);
        // Both loading panels start hidden, so show and Click skip them and their children until a
        // script activates them.
        loadingPanel.SetActive(false);
        Add("Text", loadingPanel.transform, typeof(Text));
        Spinner = Add("Spinner", loadingPanel.transform, typeof(AutoRotate)).transform;
        GameObject btnBack = Add("BtnBack", canvas.transform, typeof(Button));

        // These child names are what Click matches, e.g. "click BtnNextPage" runs the listeners on
        // the button stored in PanelDEMO.BtnNextPage.
        PanelDEMO = Add("PanelDEMO", canvas.transform, typeof(PanelDEMO)).GetComponent<PanelDEMO>();
        PanelDEMO.BtnRefresh = Add("BtnRefresh", PanelDEMO.transform, typeof(Button)).GetComponent<Button>();
        PanelDEMO.BtnLastPage = Add("BtnLastPage", PanelDEMO.transform, typeof(Button)).GetComponent<Button>();
        PanelDEMO.BtnNextPage = Add("BtnNextPage", PanelDEMO.transform, typeof(Button)).GetComponent<Button>();
        PanelDEMO.ParentBtnWallPaperSelect = Add("Content", PanelDEMO.transform).transform;
        PanelDEMO.LoadingPanel = Add("LoadingPanel", PanelDEMO.transform);
        PanelDEMO.LoadingPanel.SetActive(false);
        Add("Text", PanelDEMO.LoadingPanel.transform, typeof(Text));
        Add("ScreenSize", canvas.transform, typeof(Text), typeof(ShowScreenSize));

        // All three managers share one object. If it were deactivated, the frame loop would stop
        // their Update calls and drop all their coroutines.
        GameObject managers = Add("Managers", null, typeof(LoadManager), typeof(GarvitySensorManager),
            typeof(DataPullManager));
        LoadManager = managers.GetComponent<LoadManager>();
        LoadManager.ImgParent = imgParent;
        LoadManager.LoadingPanel = loadingPanel;
        LoadManager.BtnBack = btnBack.GetComponent<Button>();
        // GarvitySensorManager gets the same ImgParent as LoadManager, so both scripts work on one
        // image container.
        managers.GetComponent<GarvitySensorManager>().ImgParent = imgParent;
    }

    /// <summary>
    /// A UI object under parent, or a root of the scene when parent is null.
    /// </summary>
    private GameObject Add(string name, Transform parent, params Type[] components)
    {
        // Every object gets a RectTransform, so Show's size check applies to each of them.
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        if (parent)
        {
            gameObject.transform.SetParent(parent);
        }
        else
        {
            // Only parentless objects go into roots, and parented ones are reached through their
            // root.
            roots.Add(gameObject);
        }

        foreach (Type type in components)
        {
            gameObject.AddComponent(type);
        }

        return gameObject;
    }
}
