/*
 * Empty component; TrackCleanup.RemoveGeneratorsUnderTransform finds it beneath a container and
 * destroys it.
 */
using System;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using FluffyUnderware.Curvy.Generator.Modules;
using FluffyUnderware.DevTools;
using UnityEngine;
using Random = UnityEngine.Random;

public class PrefabGenerator : MonoBehaviour
{
}
