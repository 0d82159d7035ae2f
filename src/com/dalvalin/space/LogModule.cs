/*
 * Enum of six modules; as ints, PERSONAL is 0 and PIPELINE is 5.
 */
namespace com.dalvalin.space
{
    public enum LogModule { PERSONAL, ENGINE, UI, GAME, NETWORK, PIPELINE }
}
