/*
 * A UnityEvent with one float argument that Unity can serialize.
 */
using UnityEngine.Events;

[System.Serializable]
public class UnityEventWithFloat : UnityEvent<float> { }
