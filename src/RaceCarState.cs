using UnityEngine;

[DisallowMultipleComponent]
[AddComponentMenu("")]
public class RaceCarState : RaceCarBehaviour, ILoadingEvents
{
    public ChaseCamera chaseCamera { get; set; }
    public Color32 uiColour { get
        {
            int teamIndex = owner.playerController.state.teamIndex;
            return RaceController.instance.getTeamSettingsForTeamIndex(teamIndex).uiColour;
        }
    }

    // Allows the car to be forced to AI - for final lap, or forceAI against the player.
    // Setting it to false does NOT override and return to the player, it just disables the forceAI override.
    [System.NonSerialized] public bool forceAIOverride = false;

    public void OnLoaded()
    {
        if(!this.gameObject.activeSelf)
        {
            return;
        }
        
        updateGameObjectName();
    }

    public void OnUnload()
    {

    }

    public void updateGameObjectName()
    {
        // Name the owning race car, as the player controller could change from player1 <-> ai at runtime
        string playerControllerName = owner.playerController.gameObject.name;
        string raceCarName = playerControllerName.Replace("PlayerController_", "RaceCar_");

        owner.gameObject.name = raceCarName;
    }
}
