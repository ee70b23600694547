// The host's part of the Unity player: builds the scene that Unity would load, runs the player loop in the
// current folder, and turns lines of standard input into the user's clicks and typing.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    // The HTTP Matrix screen (UI.cs).
    public static void Matrix()
    {
        var menu = Add<Canvas>("Menu", null);
        var ui = new GameObject("UI").AddComponent<UI>();
        Serialize(ui, "clockText", Add<Text>("Clock", menu));
        var buttons = new GameObject("Buttons");
        buttons.transform.SetParent(menu.transform);
        Serialize(ui, "buttonsSpawnHolder", buttons.transform);
        Add<Button>("Settings", menu).onClick = ui.Settings;
        Add<Button>("Refresh", menu).onClick = ui.Refresh;
        Field("Path", menu).onEndEdit = ui.ChangeDefaultPath;
        var settings = Add<Canvas>("SettingsCanvas", null);
        // Disabled so clicks reach the menu: only the topmost enabled canvas gets input, and this
        // canvas is built after the menu.
        settings.enabled = false;
        Add<Text>("LogText", settings);
        Field("Registration", settings);
        Add<Button>("Return", settings).onClick = ui.ReturnButton;
        Add<Button>("Submit", settings).onClick = ui.SubmitButton;
        Add<Button>("Info", settings).onClick = ui.InfoButton;
        var prefabs = new GameObject("Prefabs");
        // Inactive, so the prefab stays out of Find, the screen and the frames; its clones become
        // active once parented under Buttons.
        prefabs.SetActive(false);
        var holder = Add<ButtonUiHolder>("MatrixButton", prefabs.transform);
        // The listener targets this holder, so Instantiate rebinds each clone's click to that
        // clone's own holder.
        holder.gameObject.AddComponent<Button>().onClick = holder.OnButtonPressed;
        holder.buttonText = Add<Text>("Name", holder);
        holder.startText = Add<Text>("Start", holder);
        holder.endText = Add<Text>("End", holder);
        holder.itemImage = Add<Image>("Image", holder);
        Serialize(ui, "buttonPrefab", holder.gameObject);
    }

    // The list screen (UIlist.cs).
    public static void List()
    {
        var canvas = Add<Canvas>("Canvas", null);
        Add<Text>("List", canvas);
        Add<Text>("Time", canvas);
        Add<Text>("Clock", canvas);
        var list = Add<UIlist>("UIlist", canvas);
        Add<Button>("Button1", canvas).onClick = list.ButtonPress1;
        Add<Button>("Button2", canvas).onClick = list.ButtonPress2;
        Add<Button>("Button3", canvas).onClick = list.ButtonPress3;
        Add<Button>("Info", canvas).onClick = list.InfoLink;
    }

    static T Add<T>(string name, Component parent) where T : Component, new()
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent?.transform);
        return gameObject.AddComponent<T>();
    }

    static InputField Field(string name, Component parent)
    {
        var field = Add<InputField>(name, parent);
        field.textComponent = Add<Text>(name + "Text", field);
        return field;
    }

    /// <summary>
    /// Sets a private field by name, as the inspector would; a name with no such field throws.
    /// </summary>
    static void Serialize(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    // "NAME" clicks that button, "N" the n-th matrix button, "NAME TEXT" types the text into that field.
    public static void Input(string line)
    {
        // Splits into at most two parts, so the typed text may hold spaces.
        var words = line.Split(' ', 2);
        var buttons = GameObject.Find("Buttons")?.transform;
        // Numbers are 1-based; out of range, or with no active Buttons, nothing is clicked.
        var target = int.TryParse(words[0], out var n)
            ? n >= 1 && n <= buttons?.childCount ? buttons.GetChild(n - 1).gameObject : null
            : GameObject.Find(words[0]);
        target?.GetComponent<Button>()?.Click();
        target?.GetComponent<InputField>()?.Type(words.Length > 1 ? words[1] : "");
    }

    // What is on screen: the active Texts of the enabled canvases.
    public static string Screen() => string.Join("\n", Player.Active().Select(g => g.GetComponent<Text>())
        .Where(text => text != null && text.GetComponentInParent<Canvas>().enabled)
        .Select(text => text.gameObject.name + ": " + text.text));
}

public static class Program
{
    // "list" starts the list screen; otherwise the HTTP Matrix screen. End of input or "quit" ends it.
    public static void Main(string[] args)
    {
        if (args.FirstOrDefault() == "list") Scenes.List();
        else Scenes.Matrix();
        var lines = new ConcurrentQueue<string>();
        // Background, so a ReadLine still blocked does not keep the process alive after quit; the
        // queue hands lines to the player loop's thread, where all scripts run.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
            lines.Enqueue("quit");
        }) { IsBackground = true }.Start();
        Player.Run(() =>
        {
            while (lines.TryDequeue(out var line))
            {
                if (line == "quit") return false;
                Scenes.Input(line);
                // Printed before the next frame, so coroutine effects show only after a later
                // line.
                Console.WriteLine(Scenes.Screen() + "\n");
            }
            return true;
        });
    }
}
