/// <summary>
/// NeverCache screens and popups are destroyed on close; AlwaysCache ones are only deactivated.
/// </summary>
public enum CacheSetting { AlwaysCache, NeverCache }
