/// <summary>
/// Receives application-specific errors raised through a platform layer.
/// </summary>
public interface IPlatformErrors
{
    void receivedApplicationSpecificError(ApplicationSpecificError appError);
}
