/*
 * A scene-wide registry of race cars that also steps their physics. Awake publishes the single
 * instance and creates both lists; the component stays disabled until OnLoaded, so FixedUpdate
 * only runs while a scene is loaded. On each physics step, every registered car first refreshes
 * its cached snapshot, then runs its ground and movement updates in that order.
 */
using UnityEngine;

using System.Collections.Generic;

public class RaceCarService : MonoBehaviour, ILoadingEvents
{
    #region Properties
    public static RaceCarService Instance
    {
        get { return instance; }
    }

    public List<RaceCar> raceCars { get; private set; }

    public List<RaceCar> raceCarsOrdered { get; private set; }
    #endregion
    #region Member
    private static RaceCarService instance = null;
    #endregion
    #region Functions
    void Awake()
    {
        // The most recently awakened service replaces any earlier instance.
        instance = this;

        this.raceCars = new List<RaceCar>();
        this.raceCarsOrdered = new List<RaceCar>();

        this.enabled = false;
    }

    public void OnLoaded()
    {
        this.enabled = true;
    }

    public void OnUnload()
    {
        this.enabled = false;
    }

    public void Register(RaceCar racer)
    {
        this.raceCars.Add(racer);
        // Both lists hold the same cars; raceCarsOrdered starts in registration order.
        this.raceCarsOrdered.Add(racer);
    }

    public void Unregister(RaceCar racer)
    {
        this.raceCarsOrdered.Remove(racer);
        this.raceCars.Remove(racer);
    }

    void FixedUpdate()
    {
        for(int i = 0; i < raceCars.Count; i++)
        {
            var raceCar = raceCars[i];
            raceCar.cachedData.UpdateCachedData(raceCar);

            raceCar.ground.RaceCarServiceFixedUpdate();
            raceCar.movement.RaceCarServiceFixedUpdate();
        }
    }
    #endregion
}
