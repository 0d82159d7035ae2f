using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace com.dalvalin.space
{
    /// <summary>
    /// Display strings. Times are end timestamps in CSTime seconds; the text shows what is left
    /// until then, never less than zero.
    /// </summary>
    public static class TextFormat
    {
        /// <summary>
        /// Thousands separated, e.g. 12500 gives "12,500".
        /// </summary>
        public static string Currency(int amount)
        {
            return amount.ToString("#,0", CultureInfo.InvariantCulture);
        }

        public static string Currency(int amount, CurrencyCode code)
        {
            return Currency(amount, CurrencyIcon(code));
        }

        public static string Currency(int amount, string icon)
        {
            return icon + Currency(amount);
        }

        /// <summary>
        /// The font icon of Cash, Keys or Diamonds; empty for the other codes.
        /// </summary>
        public static string CurrencyIcon(CurrencyCode code)
        {
            switch (code)
            {
                case CurrencyCode.Cash: return GameConstants.Icons.Cash;
                case CurrencyCode.Keys: return GameConstants.Icons.Keys;
                case CurrencyCode.Diamonds: return GameConstants.Icons.Diamonds;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// e.g. 500 Keys gives "500 Keys".
        /// </summary>
        public static string StoreItem(int amount, CurrencyCode code)
        {
            return Currency(amount) + " " + code;
        }

        public static string DesignValue(int value)
        {
            return Currency(value);
        }

        /// <summary>
        /// One decimal, e.g. 4.25 gives "4.3".
        /// </summary>
        public static string Stars(float score)
        {
            return score.ToString("0.0", CultureInfo.InvariantCulture);
        }

        public static string Likes(int likes)
        {
            return GameConstants.Icons.Likes + Currency(likes);
        }

        public static string Followers(int followers)
        {
            return Currency(followers) + (followers == 1 ? " Follower" : " Followers");
        }

        public static string SeriesPrize(int required, int total)
        {
            return string.Format("Enter {0} of {1} challenges to win", required, total);
        }

        public static string UserLevelImage(int level, int version)
        {
            return string.Format(GameConstants.Paths.userLevelImages, level, version, level, version);
        }

        /// <summary>
        /// Drops everything but letters, digits and spaces.
        /// </summary>
        public static string ValidateName(string name)
        {
            return Regex.Replace(name ?? string.Empty, @"[^\p{L}\p{N} ]", string.Empty);
        }

        /// <summary>
        /// The two largest units, e.g. "2 days 3 hours" or "5 minutes".
        /// </summary>
        public static string TimeRemaining(long endTime)
        {
            TimeSpan left = Remaining(endTime);
            if (left.Days > 0) return Unit(left.Days, "day") + " " + Unit(left.Hours, "hour");
            if (left.Hours > 0) return Unit(left.Hours, "hour") + " " + Unit(left.Minutes, "minute");
            return Unit(left.Minutes, "minute");
        }

        /// <summary>
        /// The largest non-zero unit and the next, e.g. "2d 3h"; seconds count only when
        /// showSeconds is set, e.g. "4m 10s".
        /// </summary>
        public static string TimeRemainingShort(long endTime, bool showSeconds)
        {
            TimeSpan left = Remaining(endTime);
            int[] values = { left.Days, left.Hours, left.Minutes, left.Seconds };
            string[] names = { "d", "h", "m", "s" };
            int units = showSeconds ? 4 : 3;
            int first = 0;
            while (first < units - 1 && values[first] == 0) first++;
            string text = values[first] + names[first];
            return first + 1 < units ? text + " " + values[first + 1] + names[first + 1] : text;
        }

        /// <summary>
        /// e.g. "2d 3h LEFT", or "ENDED" once endTime has passed.
        /// </summary>
        public static string ChallengeTimeRemaining(long endTime)
        {
            return endTime > CSTime.Now ? TimeRemainingShort(endTime, false) + " LEFT" : "ENDED";
        }

        /// <summary>
        /// A seconds count as a clock, e.g. 125 gives "02:05". The caller passes the count through
        /// TimeSpan.Ticks.
        /// </summary>
        public static string TimeInDigits(long seconds)
        {
            seconds = Math.Max(seconds, 0);
            return string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
        }

        static TimeSpan Remaining(long endTime)
        {
            return TimeSpan.FromSeconds(Math.Max(endTime - CSTime.Now, 0));
        }

        static string Unit(int count, string name)
        {
            return count + " " + name + (count == 1 ? string.Empty : "s");
        }
    }
}
