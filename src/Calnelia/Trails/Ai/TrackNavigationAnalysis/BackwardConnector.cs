/*
 * Derives each portal's backwards links by walking forwards links breadth-first from the goal
 * portals and recording, for every portal reached, which expanded portal pointed to it.
 * processWholeGraph(array) runs the needed order: setup stores the array and clears old state,
 * initialise seeds the open queue with the goals, iterations drain the queue, and extractResults
 * writes a backwards array onto every portal in the input. Portals that no expanded portal lists
 * in its forwards get an empty array.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Calnelia.Trails.Ai.TrackNavigationAnalysis
{
    public class BackwardConnector
    {
        /// <summary>
        /// Collects, for one portal, the expanded portals whose forwards list contains it.
        /// </summary>
        public class ConnectorNode
        {
            public TrackNavigationPortal portal = null;
            public List<TrackNavigationPortal> backward = new List<TrackNavigationPortal>();
        }

        TrackNavigationPortal[] portalsArray;

        /// <summary>
        /// Breadth-first queue, consumed from the front; portalsClosed holds portals already
        /// expanded, so a portal that is closed or queued is not queued again.
        /// </summary>
        List<TrackNavigationPortal> portalsOpen = new List<TrackNavigationPortal>();
        List<TrackNavigationPortal> portalsClosed = new List<TrackNavigationPortal>();

        Dictionary<TrackNavigationPortal, ConnectorNode> portalsRegister = new Dictionary<TrackNavigationPortal, ConnectorNode>();

        public BackwardConnector()
        {

        }

        public void processWholeGraph(TrackNavigationPortal[] portalsArray)
        {
            setup(portalsArray);
            initialise();
            processWholeGraph();
            extractResults();
        }

        // Portal data set and reset methods
        public void setup( TrackNavigationPortal[] portalsArray )
        {
            this.portalsArray = portalsArray;
            reset();
        }

        /// <summary>
        /// Called by setup, so one instance can be reused for another portal array without old
        /// links leaking in.
        /// </summary>
        public void reset()
        {
            portalsRegister.Clear();
            portalsOpen.Clear();
            portalsClosed.Clear();
        }

        public void initialise()
        {
            for (int i = 0; i < portalsArray.Length; i++)
            {
                var portal = portalsArray[i];
                if (portal.goal)
                {
                    portalsOpen.Add(portal);
                }
            }
        }

        public void processWholeGraph()
        {
            while (portalsOpen.Count > 0) processIteration();
        }

        public void processIteration()
        {
            var portal = portalsOpen[0];
            portalsOpen.RemoveAt(0);

            for (int i = 0; i < portal.forwards.Length; i++)
            {
                // Get the forward route
                var portalForward = portal.forwards[i];

                ConnectorNode registeredNode = null;
                // The link is recorded before the closed and open checks, so edges into portals
                // already expanded, such as a loop back to a goal, still appear. Example: goal G
                // forwards to A and A forwards to G; expanding G gives A.backwards [G], then
                // expanding A gives G.backwards [A] while G is not queued again.
                if (!portalsRegister.TryGetValue(portalForward, out registeredNode))
                {
                    registeredNode = new ConnectorNode();
                    registeredNode.portal = portalForward;
                    portalsRegister.Add(portalForward, registeredNode);
                }

                registeredNode.backward.Add(portal);

                // Always leave closed portals alone to not end up in a loop
                if (portalsClosed.Any(x => x == portalForward)) continue;

                // Skip if already scheduled
                if (portalsOpen.Any(x => x == portalForward)) continue;

                // If not closed or scheduled, then add to schedule
                portalsOpen.Add(portalForward);
            }

            // Mark as closed
            portalsClosed.Add(portal);
        }

        public void extractResults()
        {
            ConnectorNode registeredNode = null;
            for (int i = 0; i < portalsArray.Length; i++)
            {
                // Extract the found results from each zone
                var portal = portalsArray[i];
                if (portalsRegister.TryGetValue(portal, out registeredNode))
                {
                    portal.backwards = registeredNode.backward.ToArray();
                }
                else
                {
                    // Portals with no recorded incoming link get an empty array rather than
                    // keeping whatever array they held before.
                    portal.backwards = new TrackNavigationPortal[0];
                }
            }
        }
    }

}
