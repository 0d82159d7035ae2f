/*
 * Seconds in each time unit, for converting durations; a day is 24 × 3600 = 86400.
 */
namespace com.dalvalin.space
{
    public static class EngineConstants
    {
        public const int SECONDS_SECOND = 1;
        public const int SECONDS_MINUTE = 60;
        public const int SECONDS_HOUR = 3600;
        public const int SECONDS_DAY = 86400;
    }
}
