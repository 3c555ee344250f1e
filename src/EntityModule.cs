/*
 * Discord commands for creating, finding, editing, deleting and listing wiki entities. Entities
 * are looked up by GUID through the static Entity.FindObject or by name through
 * Entity.FindObjects. The Create, Select, Delete and Change commands carry RequireRole, while
 * Lookup runs that same precondition by hand only to decide whether to show IDs. Select keeps an
 * interactive session open and feeds each following message to Entity.Change until the user types
 * deselect or no message arrives. Every reply that shows an entity uses the embed returned by its
 * Information method.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Discord.Addons.Interactive;
using Discord.Commands;
using EmberBot.Preconditions;
using EmberBot.Wiki;

namespace EmberBot.Modules
{
    [Name("Entity")]
    public class EntityModule : InteractiveBase
    {
        /// <summary>
        /// Service provider handed to RequireRoleAttribute when Lookup checks the caller's
        /// permissions itself.
        /// </summary>
        IServiceProvider _provider;

        public EntityModule(IServiceProvider provider)
        {
            _provider = provider;
        }

        [Command("Create"), Alias("Cr"), Summary("Create a new entity"), RequireRole]
        public async Task CreateAsync(string name, string type)
        {
            Entity entity;

            // Type matching ignores case, so NPC, Npc and npc all build an Npc. Any other type
            // replies with an error and builds nothing.
            switch (type.ToLower())
            {
                case "npc":
                    entity = new Npc() { name = name };
                    break;
                case "quest":
                    entity = new Quest() { name = name };
                    break;
                default:
                    await ReplyAsync("Type not found.");
                    return;
            }

            await ReplyAsync("", false, entity.Information().Build());
        }

        [Command("Select"), Alias("Se"), Summary("Select a entity to perform certain operations on it."), RequireRole]
        public async Task SelectAsync(string id)
        {
            // The ID must parse as a GUID before any lookup is tried, so a malformed string stops
            // here with an error reply.
            if(!Guid.TryParse(id, out Guid guid))
            {
                await ReplyAsync("The given ID is not valid.");
                return;
            }

            // FindObject returns null when no entity has this GUID, and the check below turns that
            // into a reply instead of a later null dereference.
            Entity entity = Entity.FindObject(guid);

            if(entity == null)
            {
                await ReplyAsync("No entity's with the given id exists.");
                return;
            }

            await ReplyAsync("Now provide a list of available changes. Ex name:\"this is the new name\" desc:\"this is the new description\". To deselect simply type \"deselect\"");

            bool exitMsg = false;
            // Each message after the prompt is one edit attempt. The loop ends on a null message,
            // meaning nothing arrived, or on the exact text deselect, which is case-sensitive.
            while (!exitMsg)
            {
                var msg = await NextMessageAsync();

                if (msg == null || msg.Content == "deselect")
                {
                    exitMsg = true;
                    continue;
                }

                // The whole message text goes to the single-argument Change overload, which
                // reports whether it found a valid change. On true the updated embed is shown so
                // the user sees the result before sending the next edit.
                if (entity.Change(msg.Content))
                {
                    await ReplyAsync("Changes made succesfully.", false, entity.Information().Build());
                    continue;
                }
                else
                {
                    await ReplyAsync("No valid changes found.");
                    continue;
                }
            }
        }

        [Command("Delete"), Alias("De"), Summary("Delete a entity."), RequireRole]
        public async Task DeleteAsync(string id)
        {
            if (!Guid.TryParse(id, out Guid guid))
            {
                await ReplyAsync("The given ID is not valid.");
                return;
            }

            Entity entity = Entity.FindObject(guid);

            if(entity == null)
            {
                await ReplyAsync("No entity's with the given id exists.");
                return;
            }

            entity.Delete();
            await ReplyAsync("Removed succesfully.");
        }

        [Command("Change"), Alias("Ch"), Summary("Change a variable on the entity."), RequireRole]
        public async Task ChangeAsync(string id, string variable, string value)
        {
            if (!Guid.TryParse(id, out Guid guid))
            {
                await ReplyAsync("The given ID is not valid");
                return;
            }

            Entity entity = Entity.FindObject(guid);

            if(entity == null)
            {
                await ReplyAsync("No entity's with the given id exists");
                return;
            }

            // The two-argument Change reports false both for an unknown variable and for a
            // rejected value, so a single message covers both cases.
            if(entity.Change(variable, value) == false)
            {
                await ReplyAsync("Couldn't find the variable to change or the value was invalid");
                return;
            }

            await ReplyAsync("Change was made succesfully.", false, entity.Information().Build());
        }

        [Command("Lookup"), Alias("Lu"), Summary("Look for a entity and print all information about it")]
        public async Task LookupAsync(string name)
        {
            // Evaluates the RequireRole precondition for the caller rather than requiring it, so
            // anyone can look up entities but only role holders see their IDs.
            bool hasRole = new RequireRoleAttribute().CheckPermissionsAsync(Context, null, _provider).Result.IsSuccess;

            List<Entity> entities = Entity.FindObjects(name);

            // With no matches the loop below runs zero times, so this error reply is the only
            // output.
            if(entities.Count == 0)
            {
                await ReplyAsync("No entity's found in the database");
            }


            // Each match is sent as its own embed message.
            for (int i = 0; i < entities.Count; i++)
            {
                var e = entities[i].Information();
                if (hasRole)
                {
                    e.AddField(x =>
                    {
                        x.Name = "ID:";
                        x.Value = entities[i].id;
                    });
                }

                await ReplyAsync("", false, e.Build());
            }

        }

        [Command("ListAll"), Alias("La"), Summary("Lists all npcs")]
        public async Task ListAllAsync()
        {
            PaginatedMessage msg = new PaginatedMessage
            {
                Color = new Discord.Color(0, 0, 0),
                Title = "Entities",
                Options = PaginatedAppearanceOptions.Default
            };

            // Pages start as one empty string, and before entity i is appended a new page opens
            // whenever i % 8 is 7. With 10 entities, page one holds indices 0 to 6 and page two
            // holds 7 to 9, and each later page holds eight. An empty list leaves a single blank
            // page.
            List<string> pages = new List<string>();
            pages.Add("");
            for (int i = 0; i < Entity.entities.Count; i++)
            {
                if (i % 8 == 7) { pages.Add(""); }
                pages[pages.Count - 1] += Entity.entities[i].ListInfo();
            }

            msg.Pages = pages;

            await PagedReplyAsync(msg, true);
        }
    }
}
