// The host's part: loads the scene and runs its frames in real time. Standard input stands in for
// the touch screen, the GPS receiver, the compass and the display, one command a line:
//   <object> <method> [arg]    tap a button wired to that public method of a component on the object;
//                              a tap on a button that is not interactable does nothing
//   <object> = <text>          type into the object's InputField
//   press|drag <object> <x> <y>, release <object>    pointer events at a screen pixel
//   gps <lat> <lon>, heading <degrees>, wait <seconds>, show, quit
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Loads the scene, starts a reader thread that queues standard input, then runs frames until
    /// quit or the end of input. Each pass feeds StandInHost.Frame the real seconds since the
    /// previous pass and takes at most one command, so commands never pile into one frame.
    /// </summary>
    public static void Main(string[] args)
    {
        Scene.Load();
        BlockingCollection<string> lines = new BlockingCollection<string>();
        // Console.ReadLine blocks, so it runs on its own background thread and the frame loop
        // keeps going while no input arrives; CompleteAdding at the end of input lets the loop
        // stop once the queue is empty.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        float waitUntil = 0;
        while (!StandInHost.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            StandInHost.Frame((float)(now - last));
            last = now;
            // A wait holds back commands but not frames: wait 2 read at Time.time 5 sets waitUntil
            // to 7, and the next command is taken on the first frame where Time.time has reached
            // 7.
            if (Time.time >= waitUntil)
            {
                if (lines.TryTake(out string line))
                {
                    // Only quit and wait are handled here; Run splits the line again with empty
                    // entries removed and handles everything else.
                    string[] words = line.Trim().Split(' ');
                    if (words[0] == "quit")
                        break;
                    if (words[0] == "wait")
                        waitUntil = Time.time + float.Parse(words[1], CultureInfo.InvariantCulture);
                    else
                        Console.Write(Run(line));
                }
                else if (lines.IsCompleted)
                    break;
            }
            // The pause keeps the loop from spinning; the frame delta still follows the stopwatch,
            // not this sleep.
            Thread.Sleep(15);
        }
    }

    /// <summary>Carries out one command (all but wait and quit) and returns what it prints.</summary>
    public static string Run(string command)
    {
        // Repeated spaces are dropped here, so the words are the same however the command is
        // spaced; a blank line or one starting with # prints nothing.
        string[] words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return string.Empty;
        switch (words[0])
        {
            case "gps":
                StandInHost.ReportLocation(Number(words[1]), Number(words[2]));
                return string.Empty;
            case "heading":
                StandInHost.ReportHeading(Number(words[1]));
                return string.Empty;
            case "show":
                return Show();
            case "press":
            case "drag":
            case "release":
                return Pointer(words);
        }
        // Device and pointer commands are matched first; any other first word names an object, and
        // GameObject.Find finds only active ones.
        GameObject target = GameObject.Find(words[0]);
        if (target == null)
            return "no active object " + words[0] + "\n";
        // The rest of the line, rejoined with single spaces, becomes the field's text, and
        // onEndEdit is raised as when editing ends.
        if (words.Length > 1 && words[1] == "=")
        {
            InputField field = target.GetComponent<InputField>();
            field.text = string.Join(" ", words.Skip(2));
            field.onEndEdit.Invoke(field.text);
            return string.Empty;
        }
        return Tap(target, words.Length > 1 ? words[1] : string.Empty, words.Length > 2 ? string.Join(" ", words.Skip(2)) : null);
    }

    static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

    /// <summary>
    /// Calls the first public instance method of that name on any component of the object, taking
    /// one parameter when an argument is given and none otherwise. A Button wired persistently to
    /// that component and method blocks the call when it is not interactable; a method no button is
    /// wired to is still called. The argument is converted to the parameter type, e.g. "2.5" to a
    /// float.
    /// </summary>
    static string Tap(GameObject target, string methodName, string arg)
    {
        foreach (Component component in target.GetComponents<Component>())
        {
            MethodInfo method = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (arg == null ? 0 : 1));
            if (method == null)
                continue;
            Button button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => Enumerable.Range(0, b.onClick.GetPersistentEventCount())
                .Any(i => b.onClick.GetPersistentTarget(i) == component && b.onClick.GetPersistentMethodName(i) == methodName));
            if (button != null && !button.interactable)
                return button.name + " is not interactable: nothing happens\n";
            object[] args = arg == null ? null : new[] { Convert.ChangeType(arg, method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
            method.Invoke(component, args);
            return string.Empty;
        }
        return "no button " + methodName + " on " + target.name + "\n";
    }

    static string Pointer(string[] words)
    {
        // Press and drag report the pixel first; release takes no coordinates, so its event
        // carries whatever Input.mousePosition holds.
        GameObject target = GameObject.Find(words[1]);
        if (target == null)
            return "no active object " + words[1] + "\n";
        if (words[0] != "release")
            StandInHost.ReportPointer(new Vector2(Number(words[2]), Number(words[3])));
        PointerEventData data = new PointerEventData(GameObject.Find("EventSystem").GetComponent<EventSystem>());
        data.position = Input.mousePosition;
        if (words[0] == "press")
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
        else if (words[0] == "drag")
            ExecuteEvents.Execute(target, data, ExecuteEvents.dragHandler);
        else
        {
            // A release sends pointer-up and then click, the order a tap delivers them.
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
        }
        return string.Empty;
    }

    /// <summary>Every active Text and InputField as "object: text".</summary>
    public static string Show()
    {
        StringBuilder shown = new StringBuilder();
        // Only Text and InputField components are printed, one line each, in the order
        // FindObjectsOfType returns them.
        foreach (Behaviour b in UnityEngine.Object.FindObjectsOfType<Behaviour>())
        {
            if (b is Text text)
                shown.Append(b.name + ": " + text.text + "\n");
            else if (b is InputField field)
                shown.Append(b.name + ": " + field.text + "\n");
        }
        return shown.ToString();
    }
}
