// The player's typed commands: press, hold or release a pad control of device N, unplug or plug it back, wait, print the
// screen, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Commands
{
    /// <summary>
    /// Every message, including the help and the screen dump, goes to this writer.
    /// </summary>
    readonly TextWriter output;
    /// <summary>
    /// Index i holds device number i + 1. The list only grows: unplug detaches a device from
    /// InputManager but keeps it here, so a later plug or press with the same number reuses the
    /// same InputDevice object.
    /// </summary>
    readonly List<InputDevice> devices = new List<InputDevice>();

    public Commands(TextWriter output) { this.output = output; }

    // Device N (1-based) is plugged in the first time it is named.
    public InputDevice Device(int number)
    {
        // Naming device 3 first creates and attaches Pad 1, Pad 2 and Pad 3 in turn, so numbers
        // never have gaps. For a number of 0 or less the loop does nothing and the list indexer
        // throws ArgumentOutOfRangeException, an ArgumentException that Run reports.
        while (devices.Count < number)
        {
            var device = new InputDevice("Pad " + (devices.Count + 1));
            devices.Add(device);
            InputManager.AttachDevice(device);
        }
        return devices[number - 1];
    }

    // Returns false on quit.
    public bool Run(string line)
    {
        // Spaces and tabs both split words, and empty entries are dropped, so "press   A  2" gives
        // three words.
        var words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        // A blank line or a first word starting with "#" is skipped and still returns true, so the
        // caller's loop goes on.
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        try
        {
            // Command names match in any case; Control also parses the control name ignoring case.
            switch (words[0].ToLowerInvariant())
            {
                case "press":
                    var pressed = Control(words);
                    // The control is set to 1 and one frame is stepped so the game sees it down,
                    // then set to 0 with another step so it sees the release; a press therefore
                    // uses up two frames.
                    pressed.device.SetControl(pressed.control, 1f);
                    Engine.Step();
                    pressed.device.SetControl(pressed.control, 0f);
                    Engine.Step();
                    return true;
                case "hold":
                    var held = Control(words);
                    // No frame is stepped here, so the held value is first seen by the next press,
                    // wait or frames.
                    held.device.SetControl(held.control, 1f);
                    return true;
                case "release":
                    var released = Control(words);
                    released.device.SetControl(released.control, 0f);
                    return true;
                case "unplug":
                    // The device number defaults to 1; a number not named before is first created
                    // and attached by Device, then detached.
                    InputManager.DetachDevice(Device(words.Length > 1 ? int.Parse(words[1]) : 1));
                    return true;
                case "plug":
                    // Reattaches the same InputDevice object that unplug detached.
                    InputManager.AttachDevice(Device(words.Length > 1 ? int.Parse(words[1]) : 1));
                    return true;
                case "wait":
                    // The seconds are parsed with the invariant culture, so "0.5" reads the same
                    // under any system locale.
                    Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return true;
                case "frames":
                    // "frames 0" or a negative count steps nothing.
                    for (int i = int.Parse(words[1]); i > 0; i--) Engine.Step();
                    return true;
                case "screen":
                    PrintScreen();
                    return true;
                case "quit":
                    return false;
                default:
                    output.WriteLine("Unknown command '" + words[0] + "'. Commands: press|hold|release <control> [device], unplug|plug [device], wait <seconds>, frames <n>, screen, quit");
                    return true;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            // A missing argument (words[1] on a one-word line), an unparsable number, an unknown
            // control name or a device number below 1 ends up here and the loop continues; any
            // other exception propagates out of Run.
            output.WriteLine("Bad command: " + e.Message);
            return true;
        }
    }

    (InputDevice device, InputControlType control) Control(string[] words)
    {
        // An unknown control name makes Enum.Parse throw ArgumentException, which Run reports as a
        // bad command.
        var control = (InputControlType)Enum.Parse(typeof(InputControlType), words[1], true);
        int number = words.Length > 2 ? int.Parse(words[2]) : 1;
        // Checked here because Device would create nothing for 0 or less.
        if (number < 1) throw new ArgumentException("devices are numbered from 1");
        return (Device(number), control);
    }

    // The visible texts of every loaded scene: each active, enabled component with a text.
    public void PrintScreen()
    {
        var names = new List<string>();
        for (int i = 0; i < SceneManager.sceneCount; i++) names.Add(SceneManager.GetSceneAt(i).name);
        // Unscaled time is printed, so a paused or slowed time scale does not change the stamp;
        // two decimals in the invariant culture.
        output.WriteLine("== screen at " + Time.unscaledTime.ToString("0.00", CultureInfo.InvariantCulture) + " s; scenes: " + string.Join(", ", names));
        // Each text is indented two spaces, and the closing "==" marks where this dump ends in the
        // output.
        foreach (var text in VisibleTexts()) output.WriteLine("  " + text);
        output.WriteLine("==");
    }

    /// <summary>
    /// Each entry reads "objectname: text". The text is found by reflection, so any text component
    /// type is covered without naming it; entries come in the order FindObjectsOfType returns.
    /// </summary>
    public static List<string> VisibleTexts()
    {
        var texts = new List<string>();
        foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<Behaviour>())
        {
            // isActiveAndEnabled drops disabled components; Hidden then drops those under a hiding
            // ancestor.
            if (!behaviour.isActiveAndEnabled || Hidden(behaviour.transform)) continue;
            // Only a public property named "text" of type string matches; other components give
            // null and are skipped through the "?.".
            var property = behaviour.GetType().GetProperty("text", typeof(string));
            var text = property?.GetValue(behaviour) as string;
            if (!string.IsNullOrEmpty(text)) texts.Add(behaviour.gameObject.name + ": " + text);
        }
        return texts;
    }

    // Text under a switched-off Canvas, a transparent CanvasGroup or a screen parked off screen is not on screen, nor under
    // a chase camera HUD's or the header bar's animator told to hide (isVisible false: its clips take the panel, widget or
    // header off screen).
    static bool Hidden(Transform t)
    {
        // Walks from the component's own transform up through each parent to the root; the first
        // hiding transform decides.
        for (; t != null; t = t.parent)
        {
            var canvas = t.GetComponent<Canvas>();
            var group = t.GetComponent<CanvasGroup>();
            // Alpha below 0.01 counts as transparent. The position test uses Unity's approximate
            // Vector3 equality against UIScreenManager.cOffscreenPos.
            if (canvas != null && !canvas.enabled || group != null && group.alpha < 0.01f || t.localPosition == UIScreenManager.cOffscreenPos) return true;
            // An Animator with isVisible false hides its subtree only when the transform is under
            // a ChaseCameraUI (GetComponentInParent includes the transform itself) or carries a
            // HeaderBar; elsewhere that bool is ignored.
            if (t.GetComponent<Animator>() is Animator animator && !animator.GetBool(Animator.StringToHash("isVisible")) && (t.GetComponentInParent<ChaseCameraUI>() != null || t.GetComponent<HeaderBar>() != null)) return true;
        }
        return false;
    }
}
