/*
 * Gives the production backend a second name, Live, as a constant.
 */
namespace com.dalvalin.space
{
    public static class WebServiceBackend
    {
        public const GameConstants.Backend Live = GameConstants.Backend.Production;
    }
}
