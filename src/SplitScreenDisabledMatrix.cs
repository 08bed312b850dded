/// <summary>
/// Bit flags, one per player count, so they can be combined; for example, 2|8 gives 10.
/// </summary>
public enum SplitScreenDisabledMatrix {
    disabledOn1Player = 1,
    disabledOn2PlayerSplitScreen = 2,
    disabledOn3PlayerSplitScreen = 4,
    disabledOn4PlayerSplitScreen = 8
}
