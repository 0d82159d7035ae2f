/*
 * Challenge kinds, read from the "category" field by ChallengeData.
 */
namespace com.dalvalin.space
{
    public enum ChallengeCategory { None, Daily, Tutorial }
}
