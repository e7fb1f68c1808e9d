namespace Aether.Services;

/// <summary>RIMG header of an image.</summary>
public record RimgHeader(long Size, bool Encrypted, bool Thin);
