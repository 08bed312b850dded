/*
 * Animates the two speed-line meshes beside the chase camera according to the target car's forward
 * speed and active boost level. Each boost level has its own settings, plus level 0 for no boost.
 * Update picks the settings for the current level and eases speed, rotation, intensity and alpha
 * cutoff toward values sampled at the car's normalised speed. It also swaps textures when the
 * level changes and scrolls a UV offset. syncMaterialParameters pushes that state to both
 * materials in Start and before each cull, setting textures only when they are flagged as changed.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class ChaseCameraWorld : MonoBehaviour {

    public ChaseCamera chaseCamera;
    public Camera worldCamera;
    public MeshRenderer speedLinesL;
    public MeshRenderer speedLinesR;

    /// <summary>
    /// Last boost level whose textures were applied; it starts at None to match the level 0
    /// textures set in Start.
    /// </summary>
    private BoostLevel previousBoostLevel;
    private Texture2D textureLines;
    /// <summary>
    /// Set when textureLines is replaced so the next sync uploads it to both materials, and cleared
    /// after the upload; textureGradientChanged works the same way.
    /// </summary>
    private bool textureLinesChanged;
    private Texture2D textureGradient;
    private bool textureGradientChanged;
    /// <summary>
    /// Current eased values that the materials receive; speed scrolls the UV y offset and rotation
    /// scrolls the UV x offset.
    /// </summary>
    private float speed;
    private float rotation;
    private float intensity;
    private float alphaCutoff;
    /// <summary>
    /// Accumulated scroll offset, passed through the x and y of _Animation.
    /// </summary>
    private Vector2 uv;

    private void Start() {
        this.previousBoostLevel = BoostLevel.None;
        this.textureLines = TrailsSettings.chaseCamera.speedLinesLv0.textureLines;
        this.textureLinesChanged = true;
        this.textureGradient = TrailsSettings.chaseCamera.speedLinesLv0.textureGradient;
        this.textureGradientChanged = true;
        this.speed = TrailsSettings.chaseCamera.speedLinesLv0.speed.min;
        this.rotation = TrailsSettings.chaseCamera.speedLinesLv0.rotation.min;
        this.intensity = TrailsSettings.chaseCamera.speedLinesLv0.intensity.min;
        this.alphaCutoff = TrailsSettings.chaseCamera.speedLinesLv0.alphaCutoff;
        this.uv = Vector2.zero;
        this.syncMaterialParameters();
    }

    /// <summary>
    /// Maps value into 0..1 across min..max; for example, min 10, max 50 and value 30 give 0.5.
    /// Values outside the range clamp, and an empty or inverted range returns 0.
    /// </summary>
    private float normalisedValue01(float min, float max, float value) {
        if(max - min <= 0f) {
            return 0f;
        }
        return Mathf.Clamp01((value - min) / (max - min));
    }

    private void updateTargetParameters(float currentCarSpeed, SpeedLineSettings speedLines) {
        float normalisedCarSpeed = this.normalisedValue01(speedLines.carSpeed.min, speedLines.carSpeed.max, currentCarSpeed);
        // Each curve is sampled at the same normalised speed, so every target value follows car
        // speed.
        float blendSpeed = speedLines.blendSpeed.getValueAtPoint(normalisedCarSpeed);
        float speed = speedLines.speed.getValueAtPoint(normalisedCarSpeed);
        float rotation = speedLines.rotation.getValueAtPoint(normalisedCarSpeed);
        float intensity = speedLines.intensity.getValueAtPoint(normalisedCarSpeed);

        // The per-second blend rate becomes a per-frame lerp factor; for example, 5 at a deltaTime
        // of 0.02 gives 0.1. Clamping to 1 stops overshoot on long frames.
        blendSpeed = Mathf.Clamp01(Time.deltaTime * blendSpeed);
        this.speed = Mathf.Lerp(this.speed, speed, blendSpeed);
        this.rotation = Mathf.Lerp(this.rotation, rotation, blendSpeed);
        this.intensity = Mathf.Lerp(this.intensity, intensity, blendSpeed);
        // alphaCutoff eases toward the fixed cutoff of the chosen settings rather than toward a
        // speed-dependent value.
        this.alphaCutoff = Mathf.Lerp(this.alphaCutoff, speedLines.alphaCutoff, blendSpeed);
    }

    private void Update() {
        if(this.chaseCamera.targetRaceCar == null) {
            return;
        }

        Vector3 localVelocity = this.transform.InverseTransformDirection(this.chaseCamera.targetRaceCar.rigidbodyRef.velocity);
        // Speed is the car's velocity along this object's forward axis, so speeds below
        // carSpeed.min, including reversing when that minimum is not negative, normalise to 0.
        float currentCarSpeed = localVelocity.z;
        bool isCurrentlyBoosting = this.chaseCamera.targetRaceCar.boosting.isCurrentlyBoosting;
        BoostLevel currentBoostLevel = this.chaseCamera.targetRaceCar.boosting.currentBoostLevel;

        // A stored boost level without active boosting falls back to the level 0 settings.
        if(isCurrentlyBoosting == false) {
            currentBoostLevel = BoostLevel.None;
        }

        switch(currentBoostLevel) {
            case BoostLevel.Level1:
                this.updateTargetParameters(currentCarSpeed, TrailsSettings.chaseCamera.speedLinesLv1);
                break;

            case BoostLevel.Level2:
                this.updateTargetParameters(currentCarSpeed, TrailsSettings.chaseCamera.speedLinesLv2);
                break;

            case BoostLevel.Level3:
                this.updateTargetParameters(currentCarSpeed, TrailsSettings.chaseCamera.speedLinesLv3);
                break;

            case BoostLevel.None:
            case BoostLevel.NumOfBoostLevels:
            default:
                this.updateTargetParameters(currentCarSpeed, TrailsSettings.chaseCamera.speedLinesLv0);
                break;
        }

        // Textures are swapped only on a level change, and the flags defer the upload to the next
        // sync.
        if(currentBoostLevel != this.previousBoostLevel) {
            this.textureLinesChanged = true;
            this.textureGradientChanged = true;
            this.previousBoostLevel = currentBoostLevel;

            switch(currentBoostLevel) {
                case BoostLevel.Level1:
                    this.textureLines = TrailsSettings.chaseCamera.speedLinesLv1.textureLines;
                    this.textureGradient = TrailsSettings.chaseCamera.speedLinesLv1.textureGradient;
                    break;

                case BoostLevel.Level2:
                    this.textureLines = TrailsSettings.chaseCamera.speedLinesLv2.textureLines;
                    this.textureGradient = TrailsSettings.chaseCamera.speedLinesLv2.textureGradient;
                    break;

                case BoostLevel.Level3:
                    this.textureLines = TrailsSettings.chaseCamera.speedLinesLv3.textureLines;
                    this.textureGradient = TrailsSettings.chaseCamera.speedLinesLv3.textureGradient;
                    break;

                case BoostLevel.None:
                case BoostLevel.NumOfBoostLevels:
                default:
                    this.textureLines = TrailsSettings.chaseCamera.speedLinesLv0.textureLines;
                    this.textureGradient = TrailsSettings.chaseCamera.speedLinesLv0.textureGradient;
                    break;
            }
        }

        this.uv.x += this.rotation * Time.deltaTime;
        // Both offsets scale by deltaTime, so rotation and speed are scroll rates per second.
        this.uv.y -= this.speed * Time.deltaTime;

    }

    /// <summary>
    /// Unity calls OnPreCull only for a component on a GameObject with a Camera, just before that
    /// camera culls, so the materials get this frame's Update values.
    /// </summary>
    private void OnPreCull() {
        this.syncMaterialParameters();
    }

    private void syncMaterialParameters() {
        if(this.textureLinesChanged) {
            this.speedLinesL.material.SetTexture("_MainTex", this.textureLines);
            this.speedLinesR.material.SetTexture("_MainTex", this.textureLines);
            this.textureLinesChanged = false;
        }
        
        if(this.textureGradientChanged) {
            this.speedLinesL.material.SetTexture("_Gradient", this.textureGradient);
            this.speedLinesR.material.SetTexture("_Gradient", this.textureGradient);
            this.textureGradientChanged = false;
        }

        // The left mesh gets the negated x offset, mirroring the right side; z and w carry
        // intensity and alpha cutoff.
        this.speedLinesL.material.SetVector("_Animation", new Vector4(-this.uv.x, this.uv.y, this.intensity, this.alphaCutoff));
        this.speedLinesR.material.SetVector("_Animation", new Vector4(this.uv.x, this.uv.y, this.intensity, this.alphaCutoff));
    }
}
