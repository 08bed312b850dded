// Localised texts and their button glyphs, a pad unplugged and plugged back during the menus and a race, the options'
// refused display settings in the save, and the debug connection's framed messages over loopback.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MiscTests : GameTest
{
    InputDevice pad;

    /// <summary>
    /// Presses the control for exactly one engine step, releases it, then runs the game for the
    /// settle time so a menu or state change can finish; callers pass longer settles where a
    /// transition takes more time.
    /// </summary>
    void Tap(InputDevice device, InputControlType control, float settle = 0.5f)
    {
        device.SetControl(control, 1f);
        Engine.Step();
        device.SetControl(control, 0f);
        Engine.Run(settle);
    }

    // Boots to the title and signs the first pad in to the main menu.
    void SignIn()
    {
        SceneManager.LoadScene("Start");
        Engine.Run(10f);
        pad = new InputDevice("Pad 1");
        InputManager.AttachDevice(pad);
        Tap(pad, InputControlType.Action1, 3f);
        Assert.Equal(GameState.MainMenu, GlobalGameState.current);
    }

    /// <summary>
    /// Matches any visible text, whatever its element name, because each entry reads "name: text";
    /// only the part after the last matching ": " has to be equal.
    /// </summary>
    static bool Shows(string text) => Commands.VisibleTexts().Any(t => t.EndsWith(": " + text));

    [Fact]
    public void CharacterSelectShowsItsPromptsWithTheGlyphsOfThePad()
    {
        SignIn();
        // Custom race, one player, the setup as it comes
        Tap(pad, InputControlType.DPadDown, 1f);
        Tap(pad, InputControlType.Action1, 1f);
        Tap(pad, InputControlType.Action1, 1f);
        Tap(pad, InputControlType.Action1, 1f);
        Assert.Equal(GameState.CustomRaceCharacterSelect, GlobalGameState.current);
        // The prompt carries the glyph code that StringUtility gives this pad, not a fixed button
        // name.
        Assert.True(Shows("<sprite=3> Change racer"));
    }

    [Fact]
    public void ButtonGlyphsFollowThePadFamilyAndTextsFollowTheTerms()
    {
        SignIn();
        // The same control maps to different sprite codes by the device's family, worked out from
        // the device name: here the DualShock and XInput names give different codes.
        Assert.Equal("<sprite=9>", StringUtility.getStringCodeForInputButton(InputControlType.MoveX, new InputDevice("Sony DualShock 4")));
        Assert.Equal("<sprite=32>", StringUtility.getStringCodeForInputButton(InputControlType.MoveX, new InputDevice("XInput Controller")));
        Assert.Equal("<sprite=4>", StringUtility.getStringCodeForInputButton(InputControlType.DPadY, pad));
        Assert.Equal("<sprite=10>", StringUtility.getStringCodeForInputButton(InputControlType.DPadY, new InputDevice("PlayStation Controller")));

        // The localised string keeps its {A} placeholder; glyph substitution is not part of this
        // lookup.
        Assert.Equal("Press {A} to join", StringUtility.getLocalisedString("CharacterSelect_JoinPrompt"));
        // An unknown term returns an empty string rather than throwing.
        Assert.Equal("", StringUtility.getLocalisedString("NoSuchTerm"));
        // The suffix follows the last digits with the teens excepted: 11 gives "th", 22 gives
        // "nd", 103 gives "rd", and 0 gets no suffix.
        Assert.Equal(new[] { "1st", "2nd", "11th", "22nd", "103rd", "0" }, new[] { 1, 2, 11, 22, 103, 0 }.Select(n => StringUtility.getNumberWithOrdinal(n)));
        // With the flag set only the suffix comes back, the form the race position text combines
        // with its own number.
        Assert.Equal("rd", StringUtility.getNumberWithOrdinal(3, true));
        // 75.25 seconds is 1 minute and 15.25 seconds, so "01:15.25"; a negative time shows as
        // zero.
        Assert.Equal("01:15.25", StringUtility.getFormattedTime(75.25f));
        Assert.Equal("00:00.00", StringUtility.getFormattedTime(-3f));
        Assert.Equal("15.25", StringUtility.getFormattedTimeNoMinutes(75.25f));
        Assert.Equal("01:15", StringUtility.getFormattedTimeNoMilliseconds(75.25f));
        // The input reads as metres per second: 10 × 3.6 gives 36.00 kph.
        Assert.Equal("36.00kph", StringUtility.getFormattedSpeed(10f, true));
        Assert.Equal("22.36mph", StringUtility.getFormattedSpeed(10f, false));
        // Each of red, green and blue becomes two upper-case hex digits (255 → FF, 128 → 80, 10 →
        // 0A); alpha is left out.
        Assert.Equal("FF800A", StringUtility.GetHexCodeFromColour(new Color32(255, 128, 10, 255)));
    }

    [Fact]
    public void BoldItalicUiTextStaysBoldAndItalicInTextMeshPro()
    {
        // No scene is loaded; the converter on the parent finds the child's legacy Text and puts a
        // TextMeshProUGUI in its place.
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(TextToTextMesh));
        var label = new GameObject("Label", typeof(Text));
        label.transform.SetParent(canvas.transform);
        label.GetComponent<Text>().fontStyle = FontStyle.BoldAndItalic;
        canvas.GetComponent<TextToTextMesh>().replaceTextComponents();
        // Unity's single BoldAndItalic style has to become the two TextMesh Pro flags together.
        Assert.Equal(FontStyles.Bold | FontStyles.Italic, label.GetComponent<TextMeshProUGUI>().fontStyle);
    }

    [Fact]
    public void APadUnpluggedInTheMenuShowsThePromptUntilItIsPluggedBackAndPressed()
    {
        SignIn();
        // The player is taken before the unplug, so the same controller can be checked once its
        // device is gone and back.
        var player = TrailsPlayerController.GetPlayerControllerWithUIControl();
        int disconnects = 0, reconnects = 0;
        InputDeviceDisconnectionHandler.OnPlayerInputDeviceOrProfileWasDisconnected.AddListener(() => disconnects++);
        InputDeviceDisconnectionHandler.OnPlayerInputDeviceAndProfileWasReconnected.AddListener(() => reconnects++);

        InputManager.DetachDevice(pad);
        Engine.Run(1.5f);
        // The handler clears the player's device, fires the disconnect event once and turns off
        // the event system so the menu ignores input.
        Assert.Null(player.input.inputDevice);
        Assert.Equal(1, disconnects);
        Assert.True(Shows("A controller was disconnected. Press <sprite=1> to reconnect."));
        Assert.False(PersistentObjects.eventSystem.enabled);
        // The menu takes no input meanwhile
        Tap(pad, InputControlType.DPadDown);
        Assert.Equal(GameState.MainMenu, GlobalGameState.current);

        InputManager.AttachDevice(pad);
        // Attaching alone isn't enough; the press on the returned pad is what rebinds the player,
        // the UI action adapter and the event system.
        Tap(pad, InputControlType.Action1, 1.5f);
        Assert.Same(pad, player.input.inputDevice);
        Assert.Equal(1, reconnects);
        Assert.False(Shows("A controller was disconnected. Press <sprite=1> to reconnect."));
        Assert.True(PersistentObjects.eventSystem.enabled);
        Assert.Same(pad, InputModuleActionAdapter.uiActions.Device);
        Assert.Equal(GameState.MainMenu, GlobalGameState.current);
    }

    [Fact]
    public void APadUnpluggedInARacePausesItAndPluggedBackTakesThePlayerBack()
    {
        SignIn();
        // Custom race for one player, as it comes, to the race
        Tap(pad, InputControlType.DPadDown, 1f);
        for (int i = 0; i < 4; i++) Tap(pad, InputControlType.Action1, 1f);
        // Waits on states with time limits rather than fixed runs, since loading times vary; the
        // three seconds after the track intro come before the press that skips it.
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.RacingTrackIntro, 15f));
        Engine.Run(3f);
        Tap(pad, InputControlType.Action1);
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.Racing, 20f));
        var player = TrailsPlayerController.localHumanPlayerControllers.Single();
        // Logging is wrapped from here so any exception thrown while the pad goes and returns is
        // counted; the real handler is put back before the count is checked.
        var logged = new LogRecorder(Debug.unityLogger.logHandler);
        Debug.unityLogger.logHandler = logged;

        InputManager.DetachDevice(pad);
        Engine.Run(1.5f);
        Assert.Equal(GameState.RacingPaused, GlobalGameState.current);
        Assert.True(Shows("A controller was disconnected. Press <sprite=1> to reconnect."));

        InputManager.AttachDevice(pad);
        Tap(pad, InputControlType.Action1, 1.5f);
        Assert.Same(pad, player.input.inputDevice);
        Assert.False(Shows("A controller was disconnected. Press <sprite=1> to reconnect."));
        // Reconnecting only hands the pad back; the race stays paused until the pause menu's
        // Resume is pressed.
        Assert.Equal(GameState.RacingPaused, GlobalGameState.current);
        // The pause menu takes the pad again: Resume
        Tap(pad, InputControlType.Action1);
        Assert.Equal(GameState.Racing, GlobalGameState.current);
        Debug.unityLogger.logHandler = logged.inner;
        Assert.Equal(0, logged.exceptions);
    }

    [Fact]
    public void ARefusedResolutionIsRevertedInTheSaveAsWellAsOnScreen()
    {
        SignIn();
        // Three steps down reach Options; left changes the resolution and Action2 applies it,
        // which opens the keep-or-revert alert with the new width already on screen.
        for (int i = 0; i < 3; i++) Tap(pad, InputControlType.DPadDown, 1f);
        Tap(pad, InputControlType.Action1, 1f);
        Assert.Equal(GameState.Options, GlobalGameState.current);
        Tap(pad, InputControlType.DPadLeft, 1f);
        Tap(pad, InputControlType.Action2, 1f);
        Assert.Equal(GameState.AlertFrontend, GlobalGameState.current);
        Assert.Equal(1600, Screen.currentResolution.width);

        // "No" is selected first
        Tap(pad, InputControlType.Action1, 1f);
        Assert.Equal(GameState.Options, GlobalGameState.current);
        Assert.Equal(1920, Screen.currentResolution.width);
        var save = TrailsPlayerController.GetPlayerControllerWithUIControl().saveData.saveGameData;
        // A default of 0 is passed so a key never written fails the check instead of matching.
        Assert.Equal(1920u, save.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForScreenResolutionWidth, 0));
        Assert.Equal(1080u, save.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForScreenResolutionHeight, 0));
    }

    [Fact]
    public void TheDebugConnectionCarriesFramedMessagesBothWaysOverLoopback()
    {
        int port = FreePort();

        var server = new BufferedTCP();
        var client = new BufferedTCP();
        BufferedTCP.Connection atServer = null, atClient = null;
        // Each list records id and payload in arrival order; the callbacks fill them only while
        // Pump runs the ends' updates.
        var toServer = new List<(int id, byte[] bytes)>();
        var toClient = new List<(int id, byte[] bytes)>();
        bool disconnected = false;
        server.onConnect = conn => atServer = conn;
        server.onReceive = (conn, id, bytes) => toServer.Add((id, bytes));
        server.onDisconnect = conn => disconnected = true;
        client.onConnect = conn => atClient = conn;
        client.onReceive = (conn, id, bytes) => toClient.Add((id, bytes));
        var logged = new LogRecorder(Debug.unityLogger.logHandler);
        Debug.unityLogger.logHandler = logged;

        try
        {
            // Nothing listens yet: the refused connection is the caller's to see
            Assert.Throws<SocketException>(() => client.Connect(IPAddress.Loopback, port));
            server.StartListening(port);
            client.Connect(IPAddress.Loopback, port);
            // Both ends must see the connection before anything is sent, or Send would run on a
            // null connection.
            Pump(server, client, () => atServer != null && atClient != null);
            Assert.Equal(port, atClient.remoteEndPoint.Port);

            // Small, empty and large messages one after another, and a reply
            var large = Enumerable.Range(0, 40000).Select(i => (byte)(i * 7)).ToArray();
            atClient.Send(1, Encoding.UTF8.GetBytes("hello"));
            atClient.Send(2, new byte[0]);
            atClient.Send(3, large);
            atServer.Send(4, Encoding.UTF8.GetBytes("world"));
            Pump(server, client, () => toServer.Count == 3 && toClient.Count == 1);
            Assert.Equal(new[] { 1, 2, 3 }, toServer.Select(m => m.id));
            Assert.Equal("hello", Encoding.UTF8.GetString(toServer[0].bytes));
            // An empty payload still arrives as its own message with its id.
            Assert.Empty(toServer[1].bytes);
            Assert.Equal(large, toServer[2].bytes);
            Assert.Equal((4, "world"), (toClient[0].id, Encoding.UTF8.GetString(toClient[0].bytes)));

            // The client hangs up: the server sees it go, and logs why
            client.Close();
            Pump(server, client, () => disconnected);
        }
        finally
        {
            // The finally block closes both ends and restores the real log handler even when an
            // assertion above throws.
            client.Close();
            server.Close();
            Debug.unityLogger.logHandler = logged.inner;
        }
        // Checked after the handler is restored; the close on the server's side logged a message
        // starting "Closing socket".
        Assert.Contains(logged.messages, m => m.StartsWith("Closing socket"));
    }

    // The server hangs up on a client from its receive callback: both ends see the connection go and keep running.
    [Fact]
    public void TheDebugConnectionServerCanHangUpFromItsReceiveCallback()
    {
        int port = FreePort();

        var server = new BufferedTCP();
        var client = new BufferedTCP();
        BufferedTCP.Connection atClient = null;
        bool serverSawItGo = false, clientSawItGo = false;
        // The server drops the connection from inside its own receive callback, while the update
        // is still handling that message.
        server.onReceive = (conn, id, bytes) => conn.Disconnect();
        server.onDisconnect = conn => serverSawItGo = true;
        client.onConnect = conn => atClient = conn;
        client.onDisconnect = conn => clientSawItGo = true;

        server.StartListening(port);
        client.Connect(IPAddress.Loopback, port);
        Pump(server, client, () => atClient != null);
        atClient.Send(1, Encoding.UTF8.GetBytes("bye"));
        // Pumping runs on a worker task so that a lock-up shows as the ten-second Wait failing
        // instead of stalling the test run; a failed assertion inside Pump faults the task and
        // comes out of Wait.
        var pumping = System.Threading.Tasks.Task.Run(() => Pump(server, client, () => serverSawItGo && clientSawItGo));
        Assert.True(pumping.Wait(10000), "hung");
        client.Close();
        server.Close();
    }

    // A loopback port that nothing listens on.
    static int FreePort()
    {
        // Port 0 lets the system pick a free port; the listener is stopped again so the port is
        // free for the test.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        return port;
    }

    // Runs both ends' queued callbacks until done, for at most five seconds.
    static void Pump(BufferedTCP a, BufferedTCP b, System.Func<bool> done)
    {
        // The limit is real time from a stopwatch, not game time; done is checked before each
        // round, so a condition already true returns without updating either end.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.ElapsedMilliseconds < 5000, "timed out");
            a.Update();
            b.Update();
            // The short sleep gives the sockets time to move data between polls.
            Thread.Sleep(5);
        }
    }

    // Passes the log on, keeping the messages and counting the exceptions.
    class LogRecorder : ILogHandler
    {
        public readonly ILogHandler inner;
        public readonly List<string> messages = new List<string>();
        public int exceptions;
        public LogRecorder(ILogHandler inner) { this.inner = inner; }
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            // The format is applied only when arguments are given; otherwise the raw text is kept,
            // so braces in a plain message don't reach string.Format.
            messages.Add(args == null || args.Length == 0 ? format : string.Format(format, args));
            inner.LogFormat(logType, context, format, args);
        }
        /// <summary>
        /// Exceptions are counted and still passed on, so the normal log keeps them too.
        /// </summary>
        public void LogException(System.Exception exception, Object context) { exceptions++; inner.LogException(exception, context); }
    }
}
