/*
 * Writes the permitted role ids and the static entity list together to database.json, and reads
 * them back by replacing both lists. TypeNameHandling.Auto records the concrete type of each
 * entity, so each comes back as Npc or Quest rather than as abstract Entity.
 */
using System.IO;
using EmberBot.Wiki;
using Newtonsoft.Json;

namespace EmberBot.Services
{
    public class SaveLoadService
    {
        const string Path = "database.json";
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        RoleService _roles;

        public SaveLoadService(RoleService roles)
        {
            _roles = roles;
        }

        public void Save()
        {
            File.WriteAllText(Path, JsonConvert.SerializeObject(new { _roles.roles, Entity.entities }, Settings));
        }

        public void Load()
        {
            if (!File.Exists(Path))
            {
                // With no file present, both lists stay as they are.
                return;
            }
            // The anonymous object only supplies the shape for deserialization; its current values
            // are not kept.
            var data = JsonConvert.DeserializeAnonymousType(File.ReadAllText(Path), new { _roles.roles, Entity.entities }, Settings);
            _roles.roles = data.roles;
            Entity.entities = data.entities;
        }
    }
}
