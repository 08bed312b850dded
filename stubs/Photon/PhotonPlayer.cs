// Stand-in for PUN classic's PhotonPlayer and Room, written for the .NET build: ids and custom properties, kept locally
// (the local player's even when not connected) and changed the way PUN changes them.
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public class PhotonPlayer
{
    public int ID { get; internal set; }
    public Hashtable CustomProperties { get; internal set; } = new Hashtable();

    internal PhotonPlayer(int id) { ID = id; }

    public static PhotonPlayer Find(int ID) => PhotonClient.FindPlayer(ID);

    // Sent to the server when in a room; kept here at once (and reported) unless expected values make the server decide.
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null) return;
        var props = PhotonProperties.StringKeys(propertiesToSet);
        bool inOnlineRoom = ID > 0 && PhotonClient.inRoom && PhotonClient.transport != null;
        if (inOnlineRoom) PhotonClient.transport.SetProperties(ID, props);
        if (!inOnlineRoom || expectedValues == null || expectedValues.Count == 0)
        {
            PhotonProperties.Merge(CustomProperties, props);
            PhotonClient.SendMonoMessage("OnPhotonPlayerPropertiesChanged", this, props);
        }
    }
}

public class Room
{
    internal bool isOpen = true;
    public string Name { get; internal set; }
    public Hashtable CustomProperties { get; internal set; } = new Hashtable();

    internal Room(string name) { Name = name; }

    public bool IsOpen
    {
        get => isOpen;
        set
        {
            if (PhotonNetwork.room != this) Debug.LogWarning("Can't set open when not in that room.");
            if (value != isOpen && PhotonClient.transport != null && PhotonClient.inRoom) PhotonClient.transport.SetRoomOpen(value);
            isOpen = value;
        }
    }

    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null) return;
        var props = PhotonProperties.StringKeys(propertiesToSet);
        if (PhotonClient.transport != null && PhotonClient.inRoom) PhotonClient.transport.SetProperties(0, props);
        if (expectedValues == null || expectedValues.Count == 0)
        {
            PhotonProperties.Merge(CustomProperties, props);
            PhotonClient.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", props);
        }
    }
}

// Custom properties as PUN keeps them: string keys only; a null value removes the key.
internal static class PhotonProperties
{
    internal static Hashtable StringKeys(Hashtable source)
    {
        var result = new Hashtable();
        foreach (var e in source.Where(e => e.Key is string)) result[e.Key] = e.Value;
        return result;
    }

    internal static void Merge(Hashtable target, Hashtable changes)
    {
        foreach (var e in changes)
            if (e.Value == null) target.Remove(e.Key); else target[e.Key] = e.Value;
    }
}
