using UnityEngine;

[ExecuteInEditMode]
public class SpeedBoost : MonoBehaviour
{
    // Pointers
    [ReadOnly] public bool floorValid;
    [ReadOnly] public Vector3 floorPoint;
    [ReadOnly] public Vector3 floorUp;

    // Default visuals
    public Color defaultColor;
    public MeshRenderer padMesh;
    public MeshRenderer glowMesh;
    public float glowSpeed;
    public float glowCutoff;
    public float glowIntensity;

    // Visual state data for when a car is over it
    int triggerTeamIndex;
    float triggerTime;
    public float triggerAnimationLength; // time it takes for the intial trigger colour change to wipe down the mat

    // Visual state data for when the car leaves it
    float activatedTime;
    public float activatedSpeed;
    public float activatedCutoff;
    public float activatedIntensity;
    public float activatedAnimationLength; // length of time to differentate from the activation state to our default

    MaterialPropertyBlock propertyBlock;

    void Update ()
    {
        Color padColour = defaultColor;

        // Colour animation
        if (triggerTime > 0 && Time.time - triggerTime < triggerAnimationLength)
        {
            float timePassed = Time.time - triggerTime;
            float lerp = Mathf.Clamp01(timePassed / triggerAnimationLength);
            TeamSettings teamSettings = RaceController.instance.getTeamSettingsForTeamIndex(triggerTeamIndex);
            padColour = Color.Lerp(teamSettings.uiColour, defaultColor, lerp); // trigger colour animation
        }

        // Glow properties animation
        float glowIntensityTarget = glowIntensity;
        float glowCutoffTarget = glowCutoff;
        if (activatedTime > 0)
        {
            float timePassed = Time.time - activatedTime;
            float lerp = Mathf.Clamp01(timePassed / activatedAnimationLength);
            glowIntensityTarget = Mathf.Lerp(activatedIntensity, glowIntensity, lerp);
            glowCutoffTarget = Mathf.Lerp(activatedCutoff, glowCutoff, lerp);
        }

        // Update the force field material, colour and glow
        if (propertyBlock == null) propertyBlock = new MaterialPropertyBlock();
        padMesh.GetPropertyBlock(propertyBlock);
        propertyBlock.SetColor("_PixelColour", padColour);
        padMesh.SetPropertyBlock(propertyBlock);
        glowMesh.GetPropertyBlock(propertyBlock);
        propertyBlock.SetColor("_TintColor", padColour);
        propertyBlock.SetFloat("_Intensity", glowIntensityTarget);
        propertyBlock.SetFloat("_Cutoff", glowCutoffTarget);
        glowMesh.SetPropertyBlock(propertyBlock);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.transform.parent == null)
            return;

        RaceCar raceCar = other.transform.parent.GetComponent<RaceCar>();
        triggerTeamIndex = raceCar.playerController.state.teamIndex;
        triggerTime = Time.time;
        raceCar.boosting.doForcedBoost(raceCar.boosting.currentBoostLevel, TrailsSettings.interactiveTrackElement.speedBoostTimeToBoostFor);
        activatedTime = Time.time;
    }

    void OnTriggerStay(Collider other)
    {
        if (other.transform.parent == null)
            return;

        RaceCar raceCar = other.transform.parent.GetComponent<RaceCar>();
        triggerTeamIndex = raceCar.playerController.state.teamIndex;
        triggerTime = Time.time;
        raceCar.boosting.doForcedBoost(raceCar.boosting.currentBoostLevel, TrailsSettings.interactiveTrackElement.speedBoostTimeToBoostFor);
        activatedTime = Time.time;
    }
}
