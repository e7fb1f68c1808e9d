namespace Aether.Services;

/// <summary>Which pages the page search offers for what was typed.</summary>
public static class CommandSearch
{
    /// <summary>
    /// True when every word of the query, ignoring case, occurs in the page's translated title,
    /// its key or its English aliases, so both the shown name and the usual English words find it.
    /// </summary>
    public static bool Matches(string query, string title, string key, string aliases)
    {
        var hay = title + " " + key + " " + aliases;
        return query.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .All(w => hay.Contains(w, StringComparison.OrdinalIgnoreCase));
    }
}
