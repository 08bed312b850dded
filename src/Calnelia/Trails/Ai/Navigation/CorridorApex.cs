/*
 * Apex side values; Unknown is -1, so None is 0, Left 1, Right 2 and Both 3.
 */
namespace Calnelia.Trails.Ai.Navigation {
    public enum CorridorApex {
        Unknown = -1,
        None,
        Left,
        Right,
        Both,
    }
}
