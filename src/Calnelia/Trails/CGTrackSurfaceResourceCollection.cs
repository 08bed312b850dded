/*
 * Keeps the track-surface objects in a serializable list and exposes them through
 * ICGResourceCollection as a count and an array of components.
 */
using System;
using System.Collections.Generic;
using FluffyUnderware.Curvy.Generator;
using UnityEngine;

namespace Calnelia.Trails
{
    /// <summary>
    /// The track-surface objects a CreateTrack module manages.
    /// </summary>
    [Serializable]
    public class CGTrackSurfaceResourceCollection : ICGResourceCollection
    {
        public List<CGTrackSurfaceResource> Items = new List<CGTrackSurfaceResource>();

        public int Count
        {
            get { return Items.Count; }
        }

        public Component[] ItemsArray
        {
            // Each read builds a new CGTrackSurfaceResource array, handed out as Component[]
            // through array covariance.
            get { return Items.ToArray(); }
        }
    }
}
