/*
 * Empty component with no members; TrackCleanup.RemoveGeneratorsUnderTransform finds it under a
 * container and destroys it.
 */
using System;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using FluffyUnderware.Curvy.Generator.Modules;
using FluffyUnderware.Curvy.Shapes;
using FluffyUnderware.DevTools;
using UnityEngine;
using Random = UnityEngine.Random;

public class BarrierGenerator : MonoBehaviour
{
}
