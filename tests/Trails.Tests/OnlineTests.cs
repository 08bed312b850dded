// Online play through the loopback relay: this process is one player, gone online through its pad, and a scripted peer
// speaking the relay's frames is the other process: it joins with the game's own filter, spawns its players, votes and
// leaves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ExitGames.Client.Photon;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class OnlineTests : GameTest
{
    static readonly IPEndPoint relay = FreeEndPoint();
    InputDevice pad;

    public OnlineTests() => Environment.SetEnvironmentVariable("TRAILS_PHOTON_RELAY", relay.ToString());

    static IPEndPoint FreeEndPoint()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var endPoint = (IPEndPoint)listener.LocalEndpoint;
        listener.Stop();
        return endPoint;
    }

    void Tap(InputControlType control)
    {
        if (pad == null) InputManager.AttachDevice(pad = new InputDevice("Pad 1"));
        pad.SetControl(control, 1f);
        Engine.Step();
        pad.SetControl(control, 0f);
        Engine.Step();
    }

    // Title, main menu, Online Race for one player, the cross-play question, the character: the game connects,
    // finds no room and makes its own.
    void GoOnline()
    {
        ChooseOnline();
        Assert.True(Engine.RunUntil(() => GlobalGameState.IsInAnyLobbyState, 5f));
        TrailsSettings.networking.matchmakingLobbyCountdownDuration = 1f;
    }

    void ChooseOnline()
    {
        SceneManager.LoadScene("Start");
        Engine.Run(10f);
        Tap(InputControlType.Action1);
        Engine.Run(3f);
        Tap(InputControlType.DPadDown);
        Tap(InputControlType.DPadDown);
        Tap(InputControlType.Action1);
        Tap(InputControlType.Action1);
        Engine.Run(1f);
        Tap(InputControlType.Action1);
        Engine.Run(1f);
        Tap(InputControlType.Action1);
    }

    [Fact]
    public void TheCrossPlayQuestionAnswersYesOnAction1()
    {
        ChooseOnline();
        var save = TrailsPlayerController.localHumanPlayerControllers[0].saveData.saveGameData;
        Assert.Equal((uint)CrossPlatformPlayType.EnabledAgainstAll, save.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForCrossPlatformPlayType, 0));
    }

    // The other player's process, as the relay sees it: frames of [int32 length][Protocol.Serialize(object[])].
    sealed class Peer
    {
        readonly TcpClient tcp = new TcpClient();
        public readonly List<object[]> received = new List<object[]>();

        public Peer()
        {
            tcp.Connect(relay);
            Send("connect", "1");
        }

        public void Send(params object[] message)
        {
            var body = Protocol.Serialize(message);
            var header = new byte[4];
            int offset = 0;
            Protocol.Serialize(body.Length, header, ref offset);
            tcp.GetStream().Write(header, 0, 4);
            tcp.GetStream().Write(body, 0, body.Length);
        }

        public void Rpc(int viewId, string method, bool buffered, params object[] args) =>
            Send("rpc", viewId, method, Protocol.Serialize(args), (int)(buffered ? PhotonTargets.OthersBuffered : PhotonTargets.Others), 0, buffered);

        // Runs the game's frames until a message of that kind (an RPC: of that method) has come, and gives it.
        public object[] Await(string kind, string method = null)
        {
            object[] found;
            for (var deadline = DateTime.UtcNow.AddSeconds(5); ; Engine.Step())
            {
                while (tcp.Available > 0)
                {
                    var header = Read(4);
                    int offset = 0;
                    Protocol.Deserialize(out int length, header, ref offset);
                    received.Add((object[])Protocol.Deserialize(Read(length)));
                }
                found = received.FirstOrDefault(m => (string)m[0] == kind && (method == null || (string)m[3] == method));
                if (found != null) break;
                Assert.True(DateTime.UtcNow < deadline, "no " + kind + " " + method);
            }
            received.Remove(found);
            return found;
        }

        byte[] Read(int count)
        {
            var bytes = new byte[count];
            for (int read = 0; read < count;) read += tcp.GetStream().Read(bytes, read, count - read);
            return bytes;
        }

        // Joins with the game's own filter, reaches the lobby and spawns its players (view ids 2001...).
        public void JoinAndSpawn(int players, string platform = "generic")
        {
            Send("joinRandom", 4, PhotonNetworkManager.photonRoomEloTypeName, PhotonNetworkManager.instance.GetSQLMatchmakingString(0, 0));
            Assert.Equal(PhotonNetwork.room.Name, Await("joined")[1]);
            Send("props", 2, new Hashtable { [GlobalGameState.cTrailsGameplayStateKey] = (int)GameState.LobbyWaitingForMinimumPlayers });
            var ids = Enumerable.Range(1, players);
            Rpc(2, "RpcSpawnPlayerControllersFromNetwork", true, 2, ids.Select(i => 2000 + i).ToArray(), ids.Select(i => "remote_" + i).ToArray(),
                ids.Select(i => "Remote " + i).ToArray(), ids.Select(i => platform).ToArray(), ids.Select(i => "GENERIC_DEVICE").ToArray());
        }

        public void Leave() => tcp.Close();
    }

    static List<TrailsPlayerController> Humans => TrailsPlayerController.humanPlayerControllers;

    // A server that takes the connection and says nothing: Back is taken only after the screen's minimum time; one that
    // drops it is reported, and the alert's OK goes back to the character select.
    [Fact]
    public void ConnectingCanBeCancelledAfterItsMinimumTimeAndAFailedConnectionIsReported()
    {
        var server = new TcpListener(FreeEndPoint());
        server.Start();
        Environment.SetEnvironmentVariable("TRAILS_PHOTON_RELAY", server.LocalEndpoint.ToString());
        ChooseOnline();
        Assert.True(Engine.RunUntil(server.Pending, 5f));
        var connection = server.AcceptTcpClient();
        Tap(InputControlType.Action2);
        Assert.Equal(GameState.ConnectingToNetworkGame, GlobalGameState.current);
        connection.Close();
        Engine.Run(1f);
        Assert.Equal(GameState.AlertFrontend, GlobalGameState.current);
        Assert.Contains("PromptLabel: Could not connect to the network.", Commands.VisibleTexts());
        Tap(InputControlType.Action1);
        Engine.Run(0.5f);
        Assert.Equal(GameState.NetworkGameCharacterSelect, GlobalGameState.current);

        Tap(InputControlType.Action1);
        Assert.True(Engine.RunUntil(server.Pending, 5f));
        server.AcceptTcpClient();
        Engine.Run(2f);
        Tap(InputControlType.Action2);
        Engine.Run(0.5f);
        Assert.Equal(GameState.NetworkGameCharacterSelect, GlobalGameState.current);
        server.Stop();
    }

    [Fact]
    public void ARelayNamedByItsHostNameIsReached()
    {
        Environment.SetEnvironmentVariable("TRAILS_PHOTON_RELAY", "localhost:" + relay.Port);
        GoOnline();
    }

    [Fact]
    public void TwoPlayersMeetInOneRoomAndTheVoteAndCountdownStartTheMatchWithTeams()
    {
        GoOnline();
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Equal(CloudRegionCode.none, PhotonNetworkManager.instance.CurrentRegion);
        Assert.Equal(0, PhotonNetwork.room.CustomProperties["C0"]);

        var peer = new Peer();
        peer.JoinAndSpawn(1);
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.LobbyWaitingForFullGame, 3f));
        Assert.Equal(2, Humans.Count);

        peer.Rpc(2001, "RpcOnPlayerStateChangedOnNetwork", false, new Hashtable { ["trackVotingSelection"] = 2 });
        var start = peer.Await("rpc", "RpcStartLoadingToBackend");
        Assert.Equal(GameState.LoadingStartLoadingToBackend, GlobalGameState.current);
        var option1 = LobbyController.instance.trackIdVotingOption1;
        Assert.Equal(option1, RaceController.instance.state.track.GUID);
        Assert.Equal(option1, ((RaceControllerState)((object[])Protocol.Deserialize((byte[])start[4]))[0]).track.GUID);
        Assert.NotEqual(Humans[0].state.teamIndex, Humans[1].state.teamIndex);
        var team = (object[])Protocol.Deserialize((byte[])peer.Await("rpc", "RpcSetTeamIndexFromNetwork")[4]);
        Assert.Equal(Humans.Single(h => !h.hasAuthority).state.teamIndex, team[0]);
    }

    // Three players of one machine and the host fill a room of two teams of two: the machine's pot is split so that
    // every team gets two, and dealing ends with every team full. That machine leaving makes each of its players AI.
    [Fact]
    public void AFullRoomDealsOneMachinesPlayersOverFullTeamsAndItsLeavingHandsEachToTheAI()
    {
        GoOnline();
        var teamRacing = TrailsSettings.networking.matchmakingRaceModes.Single(m => m.GUID == "mode_teamracing");
        TrailsSettings.networking.matchmakingRaceModes = new[] { teamRacing, teamRacing };
        LobbyController.instance.resetLobbyToDefaults();
        var peer = new Peer();
        peer.JoinAndSpawn(3);
        peer.Await("rpc", "RpcStartLoadingToBackend");
        Assert.Equal(new[] { 2, 2 }, Humans.GroupBy(h => h.state.teamIndex).OrderBy(g => g.Key).Select(g => g.Count()));

        var remote = Humans.Where(h => !h.hasAuthority).ToList();
        peer.Leave();
        Assert.True(Engine.RunUntil(() => Humans.Count == 1, 3f));
        Assert.All(remote, h => Assert.False(h.state.isHuman));
    }

    // Lobby error paths: the permission re-check on coming back to the lobby is handled once (a later failure report
    // finds no listener), and a failed join, reported with Photon's short error code, goes back to the title.
    [Fact]
    public void ThePermissionCheckIsHandledOnceAndAFailedJoinGoesBackToTheTitle()
    {
        GoOnline();
        GlobalGameState.ChangeState(GameState.LoadingToLobbyScreenFinished);
        GlobalGameState.ChangeState(GameState.LobbyIntermission);
        PlatformService.networking.PermissionsCheckFailed.Invoke();
        Assert.Equal(GameState.LobbyIntermission, GlobalGameState.current);
        Assert.True(PlatformService.networking.IsConnectedToGame);

        int code = 0;
        PlatformService.networking.OnConnectToGameFailed.AddListener(c => code = c);
        PhotonNetworkManager.instance.DisconnectFromRoom();
        Assert.True(Engine.RunUntil(() => PhotonNetwork.room == null, 2f));
        PhotonNetworkManager.instance.JoinRoom("no such room");
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.TitleScreen, 2f));
        Assert.Equal(32758, code);
    }

    // The game joins a room another process made; when that host leaves, the game is handed the master client's part
    // and, as host, removes the leaver's player and waits for players again.
    [Fact]
    public void WhenTheHostLeavesTheLobbyTheOtherPlayerTakesOverAsHost()
    {
        typeof(PhotonNetwork).Assembly.GetType("PhotonRelay").GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { relay });
        var host = new Peer();
        host.Send("create", "HostRoom", 4, PhotonNetworkManager.photonRoomEloTypeName, new[] { "C0", "C1", "C2" });
        host.Await("joined");
        host.Send("props", 0, new Hashtable
        {
            ["C0"] = 0, ["C1"] = 1, ["C2"] = "remote_1|generic",
            ["trackIdVotingOption0"] = "track_canyonrun", ["trackIdVotingOption1"] = "track_bounceplains",
            ["gameModeVotingOption0Key"] = "mode_teamracing", ["gameModeVotingOption1Key"] = "mode_allvsall",
        });
        host.Send("props", 1, new Hashtable { [GlobalGameState.cTrailsGameplayStateKey] = (int)GameState.LobbyWaitingForMinimumPlayers });
        host.Rpc(2, "RpcSpawnPlayerControllersFromNetwork", true, 1, new[] { 1001 }, new[] { "remote_1" }, new[] { "Remote 1" }, new[] { "generic" }, new[] { "GENERIC_DEVICE" });

        GoOnline();
        Assert.Equal("HostRoom", PhotonNetwork.room.Name);
        Assert.False(PhotonNetwork.isMasterClient);
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.LobbyWaitingForFullGame, 3f));

        host.Leave();
        Assert.True(Engine.RunUntil(() => Humans.Count == 1, 3f));
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.LobbyWaitingForMinimumPlayers, 3f));
    }

    // The vote test's match, raced: the peer takes its car over as its process does, and the game hosts the race.
    static RaceCar RaceWithPeer(Peer peer)
    {
        peer.JoinAndSpawn(1);
        peer.Rpc(2001, "RpcOnPlayerStateChangedOnNetwork", false, new Hashtable { ["trackVotingSelection"] = 1, ["characterIdentifier"] = "char_lucas" });
        peer.Await("rpc", "RpcStartLoadingToBackend");
        peer.Send("props", 2, new Hashtable { [GlobalGameState.cTrailsGameplayStateKey] = (int)GameState.Racing });
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.Racing, 30f), GlobalGameState.current.ToString());
        object[] spawn;
        do spawn = (object[])Protocol.Deserialize((byte[])peer.Await("rpc", "RpcSpawnRaceCarFromNetwork")[4]);
        while ((int)spawn[0] != 2001);
        int carViewId = (int)spawn[1];
        peer.Send("owner", carViewId, 2);
        Engine.Step();
        return PhotonView.Find(carViewId).GetComponent<RaceCar>();
    }

    // The peer's car, on its last lap, is streamed across the line: the game times and finishes it, starts the end
    // timer on both sides and ends the race for both; the XP is counted, and the level-up screen leads to the lobby.
    [Fact]
    public void ARemoteCarsLastLapEndsTheRaceForBothAndTheLevelUpLeadsBackToTheLobby()
    {
        GoOnline();
        var log = new ExceptionCounter();
        TrailsSettings.networking.timeAfterFirstRaceCarFinishBeforeOnlineRaceAutoEnds = 1f;
        TrailsSettings.ui.postRaceOrbitCameraDuration = TrailsSettings.networking.matchmakingRaceFinishScreenAutoCountdownDuration = 0f;
        TrailsSettings.networking.matchmakingLevelUpScreenAutoCountdownDuration = 0f;
        var peer = new Peer();
        var car = RaceWithPeer(peer);
        var state = car.playerController.state;
        state.currentLapNum = state.highestLapNumRecorded = (int)RaceController.instance.state.numOfLaps - 1;
        var grid = RaceCarService.Instance.raceCars.Single(c => c.playerController.hasAuthority && c.playerController.state.isHuman).transform;
        peer.Send("ser", car.networkSync.photonView.viewID, Protocol.Serialize(new object[] { 0f, 1f, 0, grid.position + grid.right * 3f, grid.forward * 20f, grid.rotation, Vector3.zero }));
        peer.Await("rpc", "RpcFirstRaceCarDidFinish");
        Assert.True(state.hasFinishedRace);
        Assert.InRange(state.currentRaceLapTimes.Last(), 0f, 3f);
        while ((GameState)Protocol.Deserialize((byte[])peer.Await("event")[3]) != GameState.RacingHumanPlayersFinished) { }
        Assert.Equal(GameState.RacingHumanPlayersFinished, GlobalGameState.current);
        Assert.True(state.matchmakingXPEarnedDuringRace > 0);

        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.LevelUpScreen, 15f));
        Assert.Contains("XpAwardedInRaceLabel: +<size=+70>0</size> XP", Commands.VisibleTexts());
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.LobbyIntermission, 10f));
        Assert.Equal(0, log.count);
    }

    // The peer's car ends the race, but the game's player has banked far more points and wins XP: the level-up screen
    // counts it up to the whole amount.
    [Fact]
    public void TheLevelUpScreenCountsTheEarnedXPUpToItsWholeAmount()
    {
        GoOnline();
        TrailsSettings.networking.timeAfterFirstRaceCarFinishBeforeOnlineRaceAutoEnds = 1f;
        TrailsSettings.ui.postRaceOrbitCameraDuration = TrailsSettings.networking.matchmakingRaceFinishScreenAutoCountdownDuration = 0f;
        var peer = new Peer();
        var car = RaceWithPeer(peer);
        var state = car.playerController.state;
        state.currentLapNum = state.highestLapNumRecorded = (int)RaceController.instance.state.numOfLaps - 1;
        var local = Humans.Single(h => h.hasAuthority).state;
        local.totalBankedRacePoints += 10000;
        var grid = RaceCarService.Instance.raceCars.Single(c => c.playerController.hasAuthority && c.playerController.state.isHuman).transform;
        peer.Send("ser", car.networkSync.photonView.viewID, Protocol.Serialize(new object[] { 0f, 1f, 0, grid.position + grid.right * 3f, grid.forward * 20f, grid.rotation, Vector3.zero }));
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.LevelUpScreen, 20f));
        int earned = local.matchmakingXPEarnedDuringRace;
        Assert.True(earned > 0);
        Engine.Run(TrailsSettings.ui.levelUpScreenDelayBeforeAnimationStarts + 2f / TrailsSettings.ui.xpPointsCountupSpeed);
        Assert.Contains($"XpAwardedInRaceLabel: +<size=+70>{earned}</size> XP", Commands.VisibleTexts());
    }

    // The owner reports its car's lap before the host's copy of the car has crossed: the host counts laps of cars it
    // does not own from their synced motion alone (the vote after the report shows it has been handled).
    [Fact]
    public void TheHostLeavesTheLapReportOfACarItDoesNotOwnToItsOwnCount()
    {
        GoOnline();
        var peer = new Peer();
        var car = RaceWithPeer(peer);
        var log = new ExceptionCounter();
        peer.Rpc(RaceController.instance.networkSync.photonView.viewID, "RpcRaceCarDidFinishLap", false, car.networkSync.photonView.viewID);
        peer.Rpc(2001, "RpcOnPlayerStateChangedOnNetwork", false, new Hashtable { ["trackVotingSelection"] = 2 });
        Assert.True(Engine.RunUntil(() => car.playerController.state.trackVotingSelection == 2, 5f));
        Assert.Equal(0, log.count);
        Assert.Empty(car.playerController.state.currentRaceLapTimes);
    }

    // Counts the exceptions the game's frames log, from its creation on.
    sealed class ExceptionCounter : ILogHandler
    {
        readonly ILogHandler inner = Debug.unityLogger.logHandler;
        public int count;
        public ExceptionCounter() => Debug.unityLogger.logHandler = this;
        public void LogFormat(LogType type, UnityEngine.Object context, string format, params object[] args) => inner.LogFormat(type, context, format, args);
        public void LogException(Exception exception, UnityEngine.Object context) { count++; inner.LogException(exception, context); }
    }

    [Fact]
    public void MatchmakingKeepsTheSavedBlockListAndFiltersOutThosePlayers()
    {
        SceneManager.LoadScene("Start");
        Engine.Run(10f);
        Tap(InputControlType.Action1);
        Engine.Run(1f);
        var save = TrailsPlayerController.localHumanPlayerControllers[0].saveData.saveGameData;
        save.crossPlatformBlockList = "rival_1|ps4,rival_2|generic";
        var filter = PhotonNetworkManager.instance.GetSQLMatchmakingString(0, 1);
        Assert.Equal("C0 >= 0 AND C0 <= 3 AND C1 <= 3 AND C2 NOT LIKE '%rival_1|ps4%' AND C2 NOT LIKE '%rival_2|generic%'", filter);
        Assert.Equal("rival_1|ps4,rival_2|generic", save.crossPlatformBlockList);
    }

    // A lobby player of another platform is blocked by pressing its row and unblocked by pressing it again; the saved
    // entry of a player whose id ends in the same letters stays whole.
    [Fact]
    public void ALobbyPlayerOfAnotherPlatformIsBlockedAndUnblockedLeavingOtherSavedEntriesWhole()
    {
        GoOnline();
        TrailsSettings.networking.matchmakingLobbyCountdownDuration = 60f;
        var save = TrailsPlayerController.localHumanPlayerControllers[0].saveData.saveGameData;
        save.crossPlatformBlockList = "old_remote_1|ps4";
        var peer = new Peer();
        peer.JoinAndSpawn(1, "ps4");
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.LobbyWaitingForFullGame, 3f));
        Engine.Run(1f);
        var lobby = UnityEngine.Object.FindObjectOfType<LobbyScreen>();
        int row = Humans.FindIndex(h => !h.hasAuthority);
        lobby.OnPlayerButtonPressed(row);
        Assert.Equal("old_remote_1|ps4,remote_1|ps4", save.crossPlatformBlockList);
        lobby.OnPlayerButtonPressed(row);
        Assert.Equal("old_remote_1|ps4", save.crossPlatformBlockList);
    }
}
