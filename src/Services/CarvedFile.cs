namespace Aether.Services;

/// <summary>A file extracted from a volume by the file carver.</summary>
public record CarvedFile(string Kind, long Offset, long Size, string Path);
