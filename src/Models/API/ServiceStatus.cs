namespace Models.API;

/// <summary>
/// The status a service reports. The first member is the default, so an unrecognised status
/// reads as Offline.
/// </summary>
public enum ServiceStatus
{
    Offline,
    dbNotInitialized,
    dbCorrupted,
    Healthy
}
