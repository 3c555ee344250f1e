/*
 * Entity subtype that shows as "Npc" in listings and embeds.
 */
namespace EmberBot.Wiki
{
    public class Npc : Entity
    {
    }
}
