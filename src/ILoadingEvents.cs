/// <summary>
/// Two callbacks, OnLoaded and OnUnload, for loading and unloading events.
/// </summary>
public interface ILoadingEvents
{
	void OnLoaded();
	void OnUnload();
}
