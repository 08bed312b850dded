/// <summary>
/// Lists application error kinds for IPlatformErrors; only generic exists so far.
/// </summary>
public enum ApplicationSpecificError
{
    generic
}
