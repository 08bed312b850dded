// Stand-in for the Photon server, written for the .NET build: a plain relay on loopback TCP that the first player process
// starts and later ones connect to. It keeps rooms (custom properties, the lobby's SQL-like filter, open flag, player
// list and properties, master client and its hand-over, buffered RPCs) and passes RPCs, events, ownership and view data
// between the room's players as opaque bytes. Messages are object[] frames: [int32 length][Protocol.Serialize(object[])].
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using ExitGames.Client.Photon;

internal class PhotonRelay
{
    // The relay's address: TRAILS_PHOTON_RELAY as host:port (the host a name or an address), 127.0.0.1:5055 by default.
    internal static IPEndPoint EndPoint
    {
        get
        {
            var setting = Environment.GetEnvironmentVariable("TRAILS_PHOTON_RELAY");
            if (string.IsNullOrEmpty(setting)) return new IPEndPoint(IPAddress.Loopback, 5055);
            int colon = setting.LastIndexOf(':');
            return new IPEndPoint(Dns.GetHostAddresses(setting.Substring(0, colon))[0], int.Parse(setting.Substring(colon + 1)));
        }
    }

    class Peer { public TcpClient tcp; public string version; public RelayRoom room; public int actorId; public Hashtable props = new Hashtable(); }
    class RelayRoom
    {
        public string name, version, lobby;
        public int maxPlayers, nextActorId = 1, masterId;
        public bool open = true;
        public string[] lobbyProps = new string[0];
        public Hashtable props = new Hashtable();
        public readonly List<Peer> peers = new List<Peer>();
        public readonly List<object[]> bufferedRpcs = new List<object[]>();
    }

    static readonly object gate = new object();
    static readonly Dictionary<IPEndPoint, PhotonRelay> running = new Dictionary<IPEndPoint, PhotonRelay>();
    readonly TcpListener listener;
    readonly List<RelayRoom> rooms = new List<RelayRoom>();
    readonly Stopwatch clock = Stopwatch.StartNew();

    PhotonRelay(TcpListener listener) { this.listener = listener; }

    // Starts the relay at that address in this process unless one runs there already; false when the address is taken.
    internal static bool Start(IPEndPoint endPoint)
    {
        lock (gate)
        {
            if (running.ContainsKey(endPoint)) return true;
            var listener = new TcpListener(endPoint);
            try { listener.Start(); }
            catch (SocketException) { return false; }
            var relay = running[endPoint] = new PhotonRelay(listener);
            new Thread(relay.AcceptLoop) { IsBackground = true, Name = "PhotonRelay" }.Start();
            UnityEngine.Debug.Log("Photon relay listening on " + endPoint);
            return true;
        }
    }

    void AcceptLoop()
    {
        while (true)
        {
            TcpClient tcp;
            try { tcp = listener.AcceptTcpClient(); } catch (SocketException) { return; }
            tcp.NoDelay = true;
            var peer = new Peer { tcp = tcp };
            new Thread(() => ReadLoop(peer)) { IsBackground = true, Name = "PhotonRelayPeer" }.Start();
        }
    }

    void ReadLoop(Peer peer)
    {
        var stream = peer.tcp.GetStream();
        try
        {
            object[] message;
            while ((message = ReadFrame(stream)) != null)
                lock (gate) Handle(peer, message);
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        lock (gate) { Leave(peer); peer.tcp.Close(); }
    }

    internal static object[] ReadFrame(Stream stream)
    {
        var header = new byte[4];
        if (!ReadExactly(stream, header)) return null;
        int offset = 0;
        Protocol.Deserialize(out int length, header, ref offset);
        var body = new byte[length];
        if (!ReadExactly(stream, body)) return null;
        return (object[])Protocol.Deserialize(body);
    }

    static bool ReadExactly(Stream stream, byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = stream.Read(buffer, read, buffer.Length - read)) <= 0) return false;
        return true;
    }

    internal static void WriteFrame(Stream stream, params object[] message)
    {
        var body = Protocol.Serialize(message);
        var frame = new byte[body.Length + 4];
        int offset = 0;
        Protocol.Serialize(body.Length, frame, ref offset);
        Buffer.BlockCopy(body, 0, frame, 4, body.Length);
        stream.Write(frame, 0, frame.Length);
    }

    static void Send(Peer peer, params object[] message)
    {
        try { WriteFrame(peer.tcp.GetStream(), message); }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
    }

    void SendOthers(Peer sender, params object[] message)
    {
        foreach (var p in sender.room.peers) if (p != sender) Send(p, message);
    }

    // Error codes as Photon's server gives them.
    const short GameFull = 32765, GameClosed = 32764, GameDoesNotExist = 32758, GameIdAlreadyExists = 32766, NoRandomMatchFound = 32760;

    void Handle(Peer peer, object[] m)
    {
        var room = peer.room;
        switch ((string)m[0])
        {
            case "connect":
                peer.version = (string)m[1];
                Send(peer, "connected", clock.Elapsed.TotalSeconds);
                break;
            case "joinRandom":
                int max = (int)m[1];
                var match = rooms.FirstOrDefault(r => r.version == peer.version && r.lobby == (string)m[2] && r.open && r.peers.Count < r.maxPlayers &&
                                                      (max == 0 || r.maxPlayers == max) && SqlFilter.Matches((string)m[3], LobbyProperties(r)));
                if (match == null) Send(peer, "failed", "joinRandom", NoRandomMatchFound, "No match found");
                else Join(peer, match);
                break;
            case "create":
                string name = (string)m[1] ?? Guid.NewGuid().ToString();
                if (rooms.Any(r => r.name == name)) { Send(peer, "failed", "create", GameIdAlreadyExists, "A game with the specified id already exist."); break; }
                var created = new RelayRoom { name = name, version = peer.version, maxPlayers = (int)m[2], lobby = (string)m[3], lobbyProps = (string[])m[4] };
                rooms.Add(created);
                Join(peer, created);
                break;
            case "join":
                var named = rooms.FirstOrDefault(r => r.name == (string)m[1] && r.version == peer.version);
                if (named == null) Send(peer, "failed", "join", GameDoesNotExist, "Game does not exist");
                else if (!named.open) Send(peer, "failed", "join", GameClosed, "Game closed");
                else if (named.maxPlayers > 0 && named.peers.Count >= named.maxPlayers) Send(peer, "failed", "join", GameFull, "Game full");
                else Join(peer, named);
                break;
            case "leave":
                Leave(peer);
                Send(peer, "left");
                break;
            case "props":
                if (room == null) break;
                int actorId = (int)m[1];
                var target = actorId == 0 ? room.props : room.peers.FirstOrDefault(p => p.actorId == actorId)?.props;
                if (target == null) break;
                // The change is applied with no check of expected values and is passed only to the
                // other players. Photon's server applies a change that carries expected values
                // only when they match the current ones.
                foreach (var e in (Hashtable)m[2]) if (e.Value == null) target.Remove(e.Key); else target[e.Key] = e.Value;
                SendOthers(peer, "props", actorId, m[2]);
                break;
            case "open":
                if (room == null) break;
                room.open = (bool)m[1];
                SendOthers(peer, "open", m[1]);
                break;
            case "rpc":   // viewId, method, args, target, targetActorId, buffered
                if (room == null) break;
                var rpc = new object[] { "rpc", peer.actorId, m[1], m[2], m[3] };
                var targets = (PhotonTargets)(int)m[4];
                int targetActor = (int)m[5];
                if (targetActor != 0) { var to = room.peers.FirstOrDefault(p => p.actorId == targetActor); if (to != null) Send(to, rpc); }
                else if (targets != PhotonTargets.MasterClient) SendOthers(peer, rpc);
                if ((bool)m[6]) room.bufferedRpcs.Add(rpc);
                break;
            case "event":
                // Events go to every other player and are never cached, whatever RaiseEventOptions
                // held. Photon's server follows the receivers, target actors and caching set
                // there.
                if (room != null) SendOthers(peer, "event", peer.actorId, m[1], m[2]);
                break;
            case "owner":
                if (room != null) SendOthers(peer, "owner", m[1], m[2]);
                break;
            case "ser":
                if (room != null) SendOthers(peer, "ser", peer.actorId, m[1], m[2]);
                break;
            case "close":
                if (room != null && peer.actorId == room.masterId) room.peers.FirstOrDefault(p => p.actorId == (int)m[1])?.tcp.Close();
                break;
        }
    }

    static Hashtable LobbyProperties(RelayRoom room)
    {
        var visible = new Hashtable();
        foreach (var key in room.lobbyProps) if (room.props.ContainsKey(key)) visible[key] = room.props[key];
        return visible;
    }

    void Join(Peer peer, RelayRoom room)
    {
        peer.room = room;
        peer.actorId = room.nextActorId++;
        if (room.peers.Count == 0) room.masterId = peer.actorId;
        SendOthers(peer, "enter", peer.actorId, peer.props);
        room.peers.Add(peer);
        var others = room.peers.Where(p => p != peer).ToList();
        Send(peer, "joined", room.name, peer.actorId, room.masterId, room.open, room.props,
            others.Select(p => p.actorId).ToArray(), others.Select(p => p.props).ToArray());
        foreach (var rpc in room.bufferedRpcs) Send(peer, rpc);
    }

    // The leaving player goes from the room; the master client's part passes to the lowest actor id left.
    void Leave(Peer peer)
    {
        var room = peer.room;
        if (room == null) return;
        // Buffered RPCs that the leaving player sent stay in the room and still go to later
        // joiners. Photon's server removes a leaving actor's cached events when the room is set to
        // clean up on leave.
        room.peers.Remove(peer);
        peer.room = null;
        peer.props = new Hashtable();
        if (room.peers.Count == 0) { rooms.Remove(room); return; }
        if (room.masterId == peer.actorId) room.masterId = room.peers.Min(p => p.actorId);
        foreach (var p in room.peers) Send(p, "leave", peer.actorId, room.masterId);
    }
}

// The SQL-like filter of Photon's SQL lobby, over the room's lobby properties: comparisons (=, ==, !=, <>, <, <=, >, >=)
// of a property with a number or a quoted string, [NOT] LIKE with % and _, AND, OR, NOT and parentheses. A property the
// room lacks makes its comparison false.
internal static class SqlFilter
{
    static readonly Regex Token = new Regex(@"\s*(?:(?<s>'(?:[^']|'')*')|(?<n>-?\d+(?:\.\d+)?)|(?<o><=|>=|<>|!=|==|=|<|>|\(|\))|(?<w>[A-Za-z_][A-Za-z0-9_]*))");

    internal static bool Matches(string filter, Hashtable props)
    {
        if (string.IsNullOrWhiteSpace(filter)) return true;
        var tokens = new List<string>();
        for (var m = Token.Match(filter); m.Success && m.Length > 0; m = m.NextMatch()) tokens.Add(m.Value.Trim());
        int i = 0;
        return Or(tokens, ref i, props);
    }

    static bool Or(List<string> t, ref int i, Hashtable props)
    {
        bool result = And(t, ref i, props);
        while (i < t.Count && t[i].Equals("OR", StringComparison.OrdinalIgnoreCase)) { i++; result |= And(t, ref i, props); }
        return result;
    }

    static bool And(List<string> t, ref int i, Hashtable props)
    {
        bool result = Term(t, ref i, props);
        while (i < t.Count && t[i].Equals("AND", StringComparison.OrdinalIgnoreCase)) { i++; result &= Term(t, ref i, props); }
        return result;
    }

    static bool Term(List<string> t, ref int i, Hashtable props)
    {
        if (t[i].Equals("NOT", StringComparison.OrdinalIgnoreCase)) { i++; return !Term(t, ref i, props); }
        if (t[i] == "(") { i++; bool inner = Or(t, ref i, props); i++; return inner; }
        object left = props[t[i++]];
        bool not = t[i].Equals("NOT", StringComparison.OrdinalIgnoreCase);
        if (not) i++;
        string op = t[i++].ToUpperInvariant();
        object right = Literal(t[i++]);
        if (left == null) return false;
        if (op == "LIKE")
        {
            var pattern = "^" + Regex.Escape(right.ToString()).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(left.ToString(), pattern, RegexOptions.Singleline) != not;
        }
        int c = left is string || right is string
            ? string.CompareOrdinal(left.ToString(), right.ToString())
            : Convert.ToDouble(left).CompareTo(Convert.ToDouble(right));
        switch (op)
        {
            case "=": case "==": return c == 0;
            case "!=": case "<>": return c != 0;
            case "<": return c < 0;
            case "<=": return c <= 0;
            case ">": return c > 0;
            default: return c >= 0;
        }
    }

    static object Literal(string token) =>
        token.StartsWith("'") ? token.Substring(1, token.Length - 2).Replace("''", "'") : (object)double.Parse(token, System.Globalization.CultureInfo.InvariantCulture);
}
