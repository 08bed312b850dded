/*
 * Groups a team's index, score and colour for display.
 */
using UnityEngine;

internal struct TeamDisplayInfo
{
    public int teamIndex;
    public uint teamScore;
    public Color teamColour;
}
