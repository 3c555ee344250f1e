/*
 * Moderator commands that manage the role IDs kept in RoleService.roles, which the command
 * summaries describe as having bot permission, and list them by name for the current guild. Adding
 * and removing edit that list directly. The Save command calls SaveLoadService.Save.
 */
using Discord.Commands;
using EmberBot.Services;
using EmberBot.Preconditions;
using Discord;

using System.Linq;
using System.Threading.Tasks;

namespace EmberBot.Modules
{
    [Name("Moderator")]
    public class ModeratorModule : ModuleBase
    {
        private SaveLoadService _saveLoad;
        private RoleService _roles;

        public ModeratorModule(SaveLoadService saveLoad, RoleService roles)
        {
            _saveLoad = saveLoad; _roles = roles;
        }

        [Command("AddRole"), Alias("ar"), Summary("Add role to bot permission."), RequireRole]
        public async Task AddRoleAsync([Remainder] IRole role)
        {
            // An ID already present is refused, so this command never adds it a second time.
            if (_roles.roles.Contains(role.Id))
            {
                await ReplyAsync($"{role} added already.");
                return;
            }
            _roles.roles.Add(role.Id);
            await ReplyAsync($"{role.Name} added succesfully.");
        }

        [Command("RemoveRole"), Alias("rr"), Summary("Remove role from bot permission."), RequireRole]
        public async Task RemoveRoleAsync([Remainder] IRole role)
        {
            if (_roles.roles.Contains(role.Id) == false)
            {
                await ReplyAsync($"{role} isn't allowed anyways.");
                return;
            }
            _roles.roles.Remove(role.Id);
            await ReplyAsync($"{role.Name} removed succesfully.");
        }

        [Command("ListRoles"), Alias("lr"), Summary("Lists all roles with permissions to the bot"), RequireRole]
        public async Task ListRolesAsync()
        {
            EmbedBuilder msg = new EmbedBuilder
            {
                Color = new Color(0, 0, 255),
                Title = "Roles with permission"
            };

            for(int i = 0; i < _roles.roles.Count; i++)
            {
                // Each stored ID is matched against the current guild's roles. An ID with no match
                // yields null from ?.Name and leaves an empty line. The description starts null,
                // and concatenation treats that as empty.
                msg.Description += "\n" + Context.Guild.Roles.ToList().Find(a => a.Id == _roles.roles[i])?.Name;
            }

            await ReplyAsync("", false, msg.Build());
        }

        [Command("Save"), Summary("Save all changes to the database"), RequireRole]
        public async Task SaveAsync()
        {
            _saveLoad.Save();
            await ReplyAsync("Saved succesfully");
        }
    }
}
