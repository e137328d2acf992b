/// <summary>
/// Holds the runtime's version as four integer constants: primary, secondary, release, build.
/// </summary>
public static class NorvefenRelease
{
    public const int VerPrimary = 2;
    public const int VerSecondary = 0;
    public const int VerRelease = 1;
    public const int VerBuild = 1280;
}
