/*
 * Holds a reference to the world camera used by the front end.
 */
using UnityEngine;

public class FrontendWorldCamera : MonoBehaviour
{
    public Camera worldCamera;
}
