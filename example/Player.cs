// Stands in for Unity's scene, player loop and renderer: builds the objects that ContentUI's fields
// name, runs what is posted to it and FixedUpdate each frame, clicks buttons and prints what is visible.
using System.Collections.Concurrent;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Because this is the current SynchronizationContext, awaits in the game post their continuations
/// here, and they run only when Frame drains the queue, on the thread calling Frame.
/// </summary>
public class Player : SynchronizationContext
{
    /// <summary>
    /// Post may be called from thread-pool threads while Frame dequeues on the main thread, hence a
    /// concurrent queue; each entry keeps its callback with its state.
    /// </summary>
    readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted = new();
    readonly TextWriter output;
    /// <summary>
    /// Counts async operations started and not yet completed; async void methods report to the
    /// current context through OperationStarted and OperationCompleted, and Busy combines this with
    /// the queue.
    /// </summary>
    int running;

    public readonly ContentUI Game = new GameObject("ContentUI").AddComponent<ContentUI>();
    readonly GameObject canvas = new GameObject("Canvas");
    /// <summary>
    /// Kept outside canvas, so Walk(canvas) never prints or clicks it, but Find searches it as a
    /// second root; a ContentUI field named QuestSwitchItem gets it as a prefab with Text and
    /// Button. Copies made from it are named with "(Clone)", so they never shadow it in Find.
    /// </summary>
    readonly GameObject template = new GameObject("QuestSwitchItem");

    /// <summary>What the last frame showed: a line for each visible text, button and option picture.</summary>
    public string Screen { get; private set; }

    /// <summary>True while async work of the game runs or waits to run on this thread.</summary>
    public bool Busy => running > 0 || !posted.IsEmpty;

    public Player(TextWriter output = null)
    {
        this.output = output;
        // Installed before Start runs, so continuations of async work begun in Start come back
        // through Post to this queue.
        SetSynchronizationContext(this);
        // Object names match ContentUI field names, since the reflection loop below binds each
        // field to the first object found with its name.
        var game = Add(canvas, "Game");
        foreach (var name in new[] { "TextAnswer", "StatusAll", "StatusTrue", "StatusFalse" })
        {
            Add(game, name, "");
        }
        var options = Add(game, "ImageOptions");
        for (int i = 1; i <= 4; i++)
        {
            var image = Add(options, $"{i}").AddComponent<Image>();
            // image is declared inside the loop, so each listener passes its own option to
            // SwitchImage.
            image.gameObject.AddComponent<Button>().onClick.AddListener(() => Game.SwitchImage(image));
        }
        Add(game, "Back", click: Game.RedoQuestion);
        Add(game, "Next", click: Game.NextQuestion);
        Add(game, "Skip", click: Game.NextQuestionFalse);
        Add(game, "Categories", click: Game.SwitchCaregoty);
        var questSwitch = Add(canvas, "QuestSwitch");
        Add(questSwitch, "QuestSwitchList");
        Add(questSwitch, "LanguageEmpty", "No topics: add folders to QuestCollection.");
        var questSwitchCategory = Add(canvas, "QuestSwitchCategory");
        Add(questSwitchCategory, "QuestSwitchListCategory");
        Add(questSwitchCategory, "CategoryEmpty", "No categories in this topic.");
        Add(questSwitchCategory, "Topics", click: Game.SwitchLevel);
        Add(Add(canvas, "QuestLoad"), "TextLoadLevels", "");
        Add(canvas, "QuestEmpty", "No pictures in this category.");
        var trueUI = Add(canvas, "TrueUI", "Right!");
        Add(trueUI, "TimeText1", "");
        Add(trueUI, "TimeImage1").AddComponent<Image>();
        var falseUI = Add(canvas, "FalseUI", "Wrong!");
        Add(falseUI, "TimeText2", "");
        Add(falseUI, "TimeImage2").AddComponent<Image>();
        var fin = Add(canvas, "FinUI");
        Add(fin, "StatusTrueFin", "");
        Add(fin, "StatusFalseFin", "");
        Add(fin, "Again", click: Game.StartQuestion);
        template.AddComponent<Text>().text = "";
        template.AddComponent<Button>();
        // Binds each public or [SerializeField] instance field by name. A List<Image> gets the
        // Image of each child of the found object in order, so ImageOptions yields options 1 to 4;
        // other generic types get a new empty instance; otherwise the object itself, its transform
        // or its component of the field's type is set. A non-generic field with no object of that
        // name keeps its default.
        foreach (var field in typeof(ContentUI).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                     .Where(field => field.IsPublic || field.IsDefined(typeof(SerializeField))))
        {
            var found = Find(field.Name);
            if (field.FieldType == typeof(List<Image>))
            {
                field.SetValue(Game, found.transform.Cast<Transform>().Select(option => option.gameObject.GetComponent<Image>()).ToList());
            }
            else if (field.FieldType.IsGenericType)
            {
                field.SetValue(Game, Activator.CreateInstance(field.FieldType));
            }
            else if (found)
            {
                field.SetValue(Game, field.FieldType == typeof(GameObject) ? found : field.FieldType == typeof(Transform) ? found.transform : found.GetComponent(field.FieldType));
            }
        }
        // Start runs only after every field is bound, then Show prints the first screen.
        Call("Start");
        Show();
    }

    /// <summary>
    /// Depth-first through canvas and then template, inactive objects included; the first match
    /// wins, and null when nothing has that name.
    /// </summary>
    public GameObject Find(string name) =>
        new[] { canvas, template }.SelectMany(root => Walk(root, true)).FirstOrDefault(found => found.name == name);

    /// <summary>Runs what was posted to the main thread, then FixedUpdate, and prints the screen if it changed.</summary>
    public void Frame()
    {
        // Loops until the queue is empty, so work posted while draining, such as a continuation
        // chained by another, also runs in this frame.
        while (posted.TryDequeue(out var work))
        {
            work.callback(work.state);
        }
        Call("FixedUpdate");
        Show();
    }

    /// <summary>Runs frames until no async work is left.</summary>
    public void Settle()
    {
        // A do-while runs at least one frame even when idle, so FixedUpdate and Show follow every
        // click.
        do
        {
            Frame();
        } while (Busy);
    }

    /// <summary>Clicks the visible button with this label or name; false when there is none.</summary>
    public bool Click(string label)
    {
        // Only active objects under canvas are searched, the first match in walk order winning. A
        // label is compared with the object's Text, so a list item reading "Animals" is found by
        // that word even though its name ends in "(Clone)"; option buttons carry no Text, so "1"
        // to "4" match their names.
        var button = Walk(canvas, false).FirstOrDefault(shown => shown.GetComponent<Button>() && (Label(shown) == label || shown.name == label));
        button?.GetComponent<Button>().onClick.Invoke();
        return button != null;
    }

    /// <summary>
    /// Only queues; nothing runs until the next Frame.
    /// </summary>
    public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue((callback, state));

    public override void OperationStarted() => Interlocked.Increment(ref running);

    public override void OperationCompleted() => Interlocked.Decrement(ref running);

    static GameObject Add(GameObject parent, string name, string text = null, Action click = null)
    {
        var created = new GameObject(name);
        created.transform.SetParent(parent.transform);
        if (text != null)
        {
            created.AddComponent<Text>().text = text;
        }
        if (click != null)
        {
            created.AddComponent<Button>().onClick.AddListener(click);
        }
        return created;
    }

    /// <summary>
    /// Parent before children; with inactive false, an object whose activeSelf is false hides its
    /// whole subtree, as an inactive parent does in Unity.
    /// </summary>
    static IEnumerable<GameObject> Walk(GameObject from, bool inactive) =>
        inactive || from.activeSelf ? from.transform.Cast<Transform>().SelectMany(child => Walk(child.gameObject, inactive)).Prepend(from) : [];

    /// <summary>
    /// A Text whose text is null also falls back to the name.
    /// </summary>
    static string Label(GameObject button) => button.GetComponent<Text>()?.text ?? button.name;

    static string Line(GameObject shown)
    {
        var text = shown.GetComponent<Text>();
        var picture = shown.GetComponent<Image>()?.sprite;
        // Buttons print as "[label]", other objects only when their Text is non-empty, as "name:
        // text"; a sprite's size is appended, e.g. "[1] 3x2" for an option showing the 3x2 test
        // picture.
        var line = shown.GetComponent<Button>() ? $"[{Label(shown)}]" : text && text.text != "" ? $"{shown.name}: {text.text}" : null;
        return line == null ? "" : line + (picture ? $" {picture.rect.width}x{picture.rect.height}" : "") + "\n";
    }

    void Show()
    {
        // Screen is replaced even without output, but written only on change, so identical frames
        // print once.
        var screen = string.Concat(Walk(canvas, false).Select(Line));
        if (screen != Screen)
        {
            output?.WriteLine(Screen = screen);
        }
    }

    /// <summary>
    /// Finds only a non-public instance method with this name and invokes it without arguments.
    /// </summary>
    void Call(string method) => typeof(ContentUI).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game, null);
}
