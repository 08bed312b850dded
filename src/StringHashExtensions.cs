// A string hash that is the same in every process (string.GetHashCode is seeded per process), for the GUID hashes that
// look up tracks, race modes, teams and characters and that travel in network messages.
internal static class StringHashExtensions
{
    // FNV-1a over the UTF-16 code units.
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            uint hash = 2166136261;
            for (int i = 0; i < text.Length; i++)
            {
                hash = (hash ^ text[i]) * 16777619;
            }
            return (int)hash;
        }
    }
}
