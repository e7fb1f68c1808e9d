namespace Aether.Services;

/// <summary>One scheduled task.</summary>
public record ScheduledJob(string Name, string State, string Next, string Last, string LastResult);
