/*
 * Serializable Unity event that passes a Collision to its listeners.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class UnityEventWithCollision : UnityEvent<Collision> { }
