/// <summary>
/// Spatial modes: not 3D, 3D played once, or 3D looping.
/// </summary>
public enum SpacialMode {
    Not3D,
    OneShot3D,
    Looping3D
}
