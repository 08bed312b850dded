/// <summary>
/// Links a source and a target TrackNavigationPortal, each with an annotation, under a uint route
/// filter.
/// </summary>
public struct NavigationNode
{
    public uint[] routeFilter;
    public TrackNavigationPortal sourcePortal;
    public TrackNavigationPortal.Annotation sourceAnnotation;
    public TrackNavigationPortal targetPortal;
    public TrackNavigationPortal.Annotation targetAnnotation;   
}
