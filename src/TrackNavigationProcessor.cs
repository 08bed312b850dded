/*
 * Runs a PortalTrainingProcessor a slice at a time. OnLoaded builds it from the analyser's route
 * filters and navigation portals and enables updates only if its queue is non-empty. Update
 * processes a set number of queue entries per frame, wrapping the index back to 0, and OnUnload
 * stops updates and drops the processor.
 */
using Calnelia.Trails.Ai.TrackNavigationAnalysis;
using UnityEngine;

[DisallowMultipleComponent]
public class TrackNavigationProcessor : MonoBehaviour, ILoadingEvents
{
    public PortalTrainingProcessor processor{get; private set;}
    [ReadOnly] public TrackNavigationAnalyser analyser;
    [Range(1,200)] private int iterationsMarker;

    public void Awake()
    {
        // Stays disabled until OnLoaded has built the processor, so Update never runs without one.
        enabled = false;
    }

    private void Update()
    {
        // For example, with 3 per frame, a queue of 5 and the marker at 4, entries 4, 0 and 1 are
        // processed and the marker ends at 2.
        int localPerFrame = TrailsSettings.raceCarAI.trackNavigationIterationsPerFrame;
        do{ // we're always guaranteed to have one iteration
            processor.processNavigationPortal(iterationsMarker);
            iterationsMarker += 1;
            if(iterationsMarker >= processor.QueueLength) {
                iterationsMarker = 0;
            }
        }while(--localPerFrame > 0);
    }
    public void OnLoaded()
    {
        processor = new PortalTrainingProcessor();
        processor.routeFilters = analyser.buildRouteFilters();
        processor.constructPriorityQueue(analyser.navigationPortals);
        // An empty queue leaves the component disabled, so Update's modulo-free wraparound never
        // runs against zero entries.
        enabled = processor.QueueLength > 0;
    }

    public void OnUnload()
    {
        enabled = false;
        processor = null;
    }


}
