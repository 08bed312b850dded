/// <summary>
/// Picks one rotation axis, with None as the zero default.
/// </summary>
public enum CameraRotationMode
{
	None = 0,
	Roll,
	Pitch,
	Yaw,
}
