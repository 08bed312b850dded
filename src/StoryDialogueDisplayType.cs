/// <summary>
/// Dialogue is either shown in sequence or one entry is picked at random.
/// </summary>
public enum StoryDialogueDisplayType {
    ShowInSequence,
    PickOneRandomly
}
