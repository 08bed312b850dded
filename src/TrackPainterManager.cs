/*
 * Pools TrackCaptureBrush components on this object. OnLoaded adds a fixed batch, AllocateBrush
 * hands one out and registers it with the hex manager, and ClearBrush returns it and unregisters
 * it. Allocating before OnLoaded throws, because the pool is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrackPainterManager : MonoBehaviour, ILoadingEvents
{
    /// <summary>
    /// Each OnLoaded call adds this many more brushes.
    /// </summary>
    private const int NUMBER_OF_ACTIVE_BRUSHES = 100;

    private List<TrackCaptureBrush> unusedBrushes = new List<TrackCaptureBrush>();
    private List<TrackCaptureBrush> inUseBrushes = new List<TrackCaptureBrush>();

    public TrackCaptureBrush AllocateBrush()
    {
        if (unusedBrushes.Count > 0)
        {
            TrackCaptureBrush active = unusedBrushes[0];
            inUseBrushes.Add(active);
            unusedBrushes.RemoveAt(0);
            TrackContainer.instance.hexManager.addActivePainter(active);
            return active;
        }

        // The pool never grows on demand; a request with none left throws.
        throw new System.Exception("Out of usable brushes! Increase number in TrackPainterManager");
    }

    public void ClearBrush(TrackCaptureBrush targetBrush)
    {
        // Returned brushes go to the back of the unused list, so allocation reuses brushes in the
        // order they were freed.
        unusedBrushes.Add(targetBrush);
        inUseBrushes.Remove(targetBrush);
        TrackContainer.instance.hexManager.removeActivePainter(targetBrush);
    }

    public void OnLoaded()
    {
        for (int i = 0; i < NUMBER_OF_ACTIVE_BRUSHES; i++)
        {
            TrackCaptureBrush trackCaptureToAdd = gameObject.AddComponent<TrackCaptureBrush>();
            unusedBrushes.Add(trackCaptureToAdd);
        }
    }

    public void OnUnload()
    {

    }
}
