/*
 * Keeps one scene-wide set of race car prefabs and hands them out through static getters that read
 * the most recently awakened instance. Every getter dereferences that instance, so calls made
 * before Awake or after OnDestroy fail.
 */
using UnityEngine;

public class RaceCarPrefabs : MonoBehaviour
{
    [Header("Gameplay")]
    public RaceCar raceCar;

    [Header("Cosmetics")]
    public RaceCarCosmetics[] raceCarCosmetics;

    [Header("Jets")]
    public RaceCarJet jetHighRes;
    public RaceCarJet jetLoRes;

    public static RaceCarPrefabs instance;

    private void Awake()
    {
        instance = this;
        for (int i = 0; i < raceCarCosmetics.Length; i++) {
        }
    }

    private void OnDestroy()
    {
        // Checking identity stops a destroyed older copy from clearing a newer copy's
        // registration.
        if (instance == this) {
            instance = null;
        }
    }

    // Get
    public static RaceCar getRaceCarGameplayPrefab()
    {
        return instance.raceCar;
    }
    public static RaceCarCosmetics getRaceCarCosmeticsPrefabWithGUID(string GUID)
    {
        // The first exact GUID match wins, so duplicates later in the array are never returned.
        for (int i = 0; i < instance.raceCarCosmetics.Length; i++) {
            if (instance.raceCarCosmetics[i].raceCarGUID == GUID) {
                return instance.raceCarCosmetics[i];
            }
        }
        Debug.LogError("Could not find raceCarCosmetics with GUID " + GUID);
        return null;
    }
    public static RaceCarJet getRaceCarJetPrefab(bool highRes = true)
    {
        if (highRes) {
            return instance.jetHighRes;
        } else {
            return instance.jetLoRes;
        }
    }
}
