// Stand-in for the FluffyUnderware.Curvy.Shapes and FluffyUnderware.Curvy.Utils namespaces, written for the .NET build:
// the game's scripts import them but use none of their types, so each holds one empty base type.
using UnityEngine;

namespace FluffyUnderware.Curvy.Shapes
{
    public abstract class CurvyShape : MonoBehaviour { }
}

namespace FluffyUnderware.Curvy.Utils
{
    public static class CurvyUtility { }
}
