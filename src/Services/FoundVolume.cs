namespace Aether.Services;

/// <summary>A volume discovered inside an image by carving.</summary>
public record FoundVolume(long Offset, long Size, string Fs, string Note = "");
