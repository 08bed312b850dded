/*
 * Marks the points of a session for analytics. No analytics service is connected, so each call
 * does nothing.
 */
public static class AnalyticsManager
{
    public static void LogSessionStart()
    {
    }

    public static void LogFrontendFinished()
    {
    }

    public static void LogBackendFinished()
    {
    }

    public static void LogRaceStart()
    {
    }

    public static void LogRaceFinished()
    {
    }
}
