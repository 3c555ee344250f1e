/*
 * Entity subtype that shows as "Quest" in listings and embeds.
 */
namespace EmberBot.Wiki
{
    public class Quest : Entity
    {
    }
}
