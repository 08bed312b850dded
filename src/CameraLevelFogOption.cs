/// <summary>
/// Chooses a level's camera fog: none, global or stylized.
/// </summary>
public enum CameraLevelFogOption {
	None,
	GlobalFog,
	StylizedFog,
}
