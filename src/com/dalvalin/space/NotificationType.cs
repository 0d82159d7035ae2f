/*
 * Gives each notification kind an explicit integer code from 0 to 8, with NONE as the zero
 * default.
 */
namespace com.dalvalin.space
{
    public enum NotificationType
    {
        NONE                        = 0,

        ALLOWANCE                   = 1,

        VOTING_COMPLETE             = 2,

        STARTED_CHALLENGE_ENDING    = 3,

        NUF_VOTING_COMPLETE         = 4,

        /// <summary>
        /// The explicit values keep each code fixed even if these members are reordered.
        /// </summary>
        MISSING_YOUR_DESIGN_3       = 5,

        MISSING_YOUR_DESIGN_14      = 6,

        MISSING_YOUR_DESIGN_28      = 7,

        SERIES_BEGIN = 8
    }
}
