/*
 * Empty MonoBehaviour with no fields or methods; adding it changes nothing by itself.
 */
using System;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using FluffyUnderware.Curvy.Generator.Modules;
using FluffyUnderware.DevTools;
using UnityEngine;
using Random = UnityEngine.Random;

public class PrefabCloner : MonoBehaviour
{
}
