/*
 * Lets a command run only for guild members who have Administrator permission or hold at least one
 * role id listed in the shared RoleService. Anyone else, including a user outside a guild, gets
 * this error text as the failed result.
 */
global using RequireRoleAttribute = EmberBot.Preconditions.RequireRoleAttribute;

using System;
using System.Linq;
using System.Threading.Tasks;
using Discord;
using Discord.Commands;
using EmberBot.Services;
using Microsoft.Extensions.DependencyInjection;

namespace EmberBot.Preconditions
{
    public class RequireRoleAttribute : PreconditionAttribute
    {
        public override Task<PreconditionResult> CheckPermissionsAsync(ICommandContext context, CommandInfo command, IServiceProvider services)
        {
            var roles = services.GetRequiredService<RoleService>().roles;
            // Role ids are read again on every check, so roles added or removed at run time apply
            // from the next command on.
            if (context.User is IGuildUser user && (user.GuildPermissions.Administrator || user.RoleIds.Any(roles.Contains)))
            {
                return Task.FromResult(PreconditionResult.FromSuccess());
            }
            return Task.FromResult(PreconditionResult.FromError("You lack a permitted role."));
        }
    }
}
