/*
 * Accepts application-specific errors in an empty handler and never raises its public event.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlatformErrors : MonoBehaviour, IPlatformErrors
{
    public UnityEvent<ApplicationSpecificError> ApplicationSpecficErrorRecieved;

    public void receivedApplicationSpecificError(ApplicationSpecificError error)
    {
    }
}
