/*
 * Computes the vmax value of each annotation on every portal, working outward from the goal
 * portals along backwards links, so a portal is valued after the portal that first queued it.
 * constructPriorityQueue walks breadth-first from the goals, valuing each portal as it is
 * dequeued, and keeps that visit order as priorityQueue. processPriorityQueue and the index
 * overload later repeat the valuation in the same order. The walk relies on backwards arrays being
 * filled in, as BackwardConnector.extractResults does.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Calnelia.Trails.Ai.TrackNavigationAnalysis
{
    public partial class PortalTrainingProcessor
    {
        /// <summary>
        /// Passed unchanged to calculateMaxValues for every non-goal annotation.
        /// </summary>
        public uint[] routeFilters;

        public List<TrackNavigationPortal> priorityQueue = new List<TrackNavigationPortal>();

        public PortalTrainingProcessor()
        {
            
        }

        public int QueueLength { get { return priorityQueue.Count; } }

        public void constructPriorityQueue(TrackNavigationPortal[] portalsArray)
        {
            // Construct the processing array
            List<TrackNavigationPortal> portalsOpen = new List<TrackNavigationPortal>();
            for (int i = 0; i < portalsArray.Length; i++)
            {
                var zone = portalsArray[i];
                if (zone.goal)
                {
                    portalsOpen.Add(zone);
                }
            }

            // Run the processing array
            List<TrackNavigationPortal> portalsClosed = new List<TrackNavigationPortal>();
            // With no goal portals the loop is skipped and priorityQueue becomes an empty list.
            if (portalsOpen.Count > 0)
            do
            {
                // Pop off the first
                var portal = portalsOpen[0];
                portalsOpen.RemoveAt(0);

                // Process value
                processNavigationPortal(portal);

                // Add backward
                for (int i = 0; i < portal.backwards.Length; i++)
                {
                    var portalBackward = portal.backwards[i];

                    if (portalsClosed.Any(x => x == portalBackward)) continue;
                    if (portalsOpen.Any(x => x == portalBackward)) continue;

                    portalsOpen.Add(portalBackward);
                }

                portalsClosed.Add(portal);
            }
            while (portalsOpen.Count > 0);

            // Push the result
            priorityQueue = portalsClosed;
        }


        /// <summary>
        /// portalIndex is a position in priorityQueue, valid from 0 to QueueLength - 1.
        /// </summary>
        public void processNavigationPortal(int portalIndex)
        {
            processNavigationPortal(priorityQueue[portalIndex]);
        }
        
        public void processNavigationPortal(TrackNavigationPortal portal)
        {
            // Run for each annotation
            int n = portal.annotations.Count;

            // Check to see if a final value, shortcut if so
            if (portal.goal)
            {
                // Goal annotations are set to zero rather than calculated, so the walk starts from
                // fixed values.
                for (int i = 0; i < n; i++)
                {
                    var annotation = portal.annotations[i];
                    annotation.vmax = NavigationValue.zero;
                    portal.annotations[i] = annotation;
                }
            }
            else
            {
                for (int i = 0; i < n; i++)
                {
                    // Each element is read into a local, updated and stored back, so the change
                    // reaches the list even when the element type is a value type.
                    var annotation = portal.annotations[i];
                    calculateMaxValues(portal, ref annotation, routeFilters, out annotation.vmax);
                    portal.annotations[i] = annotation;
                }
            }
        }

        public void processPriorityQueue()
        {
            int n = priorityQueue.Count;
            for (int i=0; i<n; i++)
            {
                processNavigationPortal(priorityQueue[i]);
            }
        }
    }
}
