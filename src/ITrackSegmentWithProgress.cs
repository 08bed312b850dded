/*
 * Declares the contract for pushing progress updates for a race car state, and a serializable
 * route that keeps an array of sectors plus their total length, which the constructor computes
 * once.
 */
using System;
using UnityEngine;

public interface ITrackProgress {
    void batchUpdateProgress(RaceCarState raceCarState);
    void removeUpdateRegistration(RaceCarState raceCarState);
    void updateProgress(RaceCarState raceCarState);
}
public interface ITrackProgressConnection
{
}

[Serializable]
public class TrackProgressRoute {
    [SerializeField] public float length;
    [SerializeField] public TrackProgressSector[] sectors;

    public TrackProgressRoute(TrackProgressSector[] sectors) {
        this.sectors = sectors;
        this.length = calculateLength();
    }

    /// <summary>
    /// Returns 0 for a null or empty sector array and otherwise sums each sector's sectorLength,
    /// e.g. sectors of 100 and 250 give 350. Only the constructor stores the result in length, so
    /// after replacing sectors call this again to refresh it.
    /// </summary>
    public float calculateLength() {
        if(sectors == null) {
            return 0;
        }
        if(sectors.Length < 1) {
            return 0;
        }
        float totalLength = 0;
        for(int i= 0; i< sectors.Length; i++) {
            TrackProgressSector data = sectors[i];
            totalLength += data.sectorLength;
        }
        return totalLength;
    }
}
