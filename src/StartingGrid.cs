/*
 * Holds the editable settings for a starting grid: position count, row layout, spacing and cross
 * offsets, heights above the track surface and facing, plus the prefab and transforms for the
 * start positions.
 */
using Calnelia;
using UnityEngine;

[SelectionBase]
public class StartingGrid : MonoBehaviour
{
    [Header("Positioning")]
    [Range(1, 16)]
    public int numOfRaceCarPositions;

    [Range(0, 1)]
    public float gridWidth;

    [Range(1, 16)]
    public int numOfCarsInARow;

    public float positionAdjust;
    public float firstRowPositionAdjust;
    public float spaceBetweenRows;
    public float lateralSpacingOffset;

    [Range(-1, 1)]
    public float startPositionsCrossOffset;

    public float startPositionsHeightAboveTrackSurface;
    public float bannerHeightAboveTrackSurface;

    public bool isReverseFacing;

    [Header("Object references")]
    public GameObject startPositionPrefab;

    public Transform[] startingPositions;
    public Transform startPositionContainer;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the Inspector; spacing and adjust
    /// fields are not set here and stay 0.
    /// </summary>
    void Reset()
    {
        numOfRaceCarPositions = 16;
        gridWidth = 0.8f;
        numOfCarsInARow = 4;
        startPositionsCrossOffset = 0;
        startPositionsHeightAboveTrackSurface = 0.2f;
        bannerHeightAboveTrackSurface = 20;
    }
}
