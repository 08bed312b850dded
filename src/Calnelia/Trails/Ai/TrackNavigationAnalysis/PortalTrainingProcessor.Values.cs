namespace Calnelia.Trails.Ai.TrackNavigationAnalysis
{
    public partial class PortalTrainingProcessor
    {
        // Value of an annotation that leads nowhere; finite so that choices can still compare against it
        const float deadEndValue = -1000000.0f;

        // Backs up the best value reachable from an annotation: every forward portal's annotations, scored by the
        // transition to them plus their own best value.
        public void calculateMaxValues(TrackNavigationPortal portal, ref TrackNavigationPortal.Annotation annotation, uint[] routeFilters, out NavigationValue vmax)
        {
            // The source is copied before vmax is written, as vmax may be a field of the annotation itself
            NavigationNode node = new NavigationNode();
            node.routeFilter = routeFilters;
            node.sourcePortal = portal;
            node.sourceAnnotation = annotation;

            vmax = new NavigationValue(deadEndValue);

            int numberOfPortals = portal.forwards != null ? portal.forwards.Length : 0;
            for (int portalIndex = 0; portalIndex < numberOfPortals; ++portalIndex)
            {
                node.targetPortal = portal.forwards[portalIndex];

                int numberOfAnnotations = node.targetPortal.annotations.Count;
                for (int targetAnnotationIndex = 0; targetAnnotationIndex < numberOfAnnotations; ++targetAnnotationIndex)
                {
                    node.targetAnnotation = node.targetPortal.annotations[targetAnnotationIndex];

                    NavigationValue action;
                    TrackNavigationPortal.calculateNavigationValue(ref node, out action);
                    vmax.CombineMax(ref action, ref node.targetAnnotation.vmax);
                }
            }
        }
    }
}
