namespace CommonValues;

/// <summary>
/// The program's service provider, set once at start-up.
/// </summary>
public static class ServiceHelper
{
    public static IServiceProvider Services { get; set; } = null!;
}
