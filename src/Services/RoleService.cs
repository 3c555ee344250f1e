/*
 * Holds the role ids that RequireRoleAttribute permits, as one shared singleton.
 */
using System.Collections.Generic;

namespace EmberBot.Services
{
    public class RoleService
    {
        public List<ulong> roles = new List<ulong>();
    }
}
