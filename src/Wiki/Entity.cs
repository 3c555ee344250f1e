/*
 * Base class for wiki entries, all kept in one static list. Constructing an entity adds it to the
 * list, Delete removes it, and lookups go by id or by case-insensitive name. Each entity gets a
 * fresh Guid, can render itself as an embed or a one-line listing labelled with its runtime class
 * name, and can change its name or description one field at a time or from text of the form
 * key:"value".
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Discord;

namespace EmberBot.Wiki
{
    public abstract class Entity
    {
        public static List<Entity> entities = new List<Entity>();

        public Guid id = Guid.NewGuid();
        public string name;
        public string desc;

        protected Entity()
        {
            entities.Add(this);
        }

        public static Entity FindObject(Guid id)
        {
            return entities.Find(e => e.id == id);
        }

        public static List<Entity> FindObjects(string name)
        {
            return entities.FindAll(e => string.Equals(e.name, name, StringComparison.OrdinalIgnoreCase));
        }

        public EmbedBuilder Information()
        {
            return new EmbedBuilder { Title = name, Description = desc }.AddField("Type", GetType().Name);
        }

        public string ListInfo()
        {
            return $"{GetType().Name}: {name}\n";
        }

        public bool Change(string variable, string value)
        {
            switch (variable)
            {
                // An empty name is refused and falls through to false, while desc accepts an empty
                // value.
                case "name" when value != "":
                    name = value;
                    return true;
                case "desc":
                    desc = value;
                    return true;
            }
            return false;
        }

        public bool Change(string text)
        {
            bool changed = false;
            // Example: name:"Selma" desc:"Old" gives two matches and sets both fields, while text
            // with no match returns false.
            foreach (Match m in Regex.Matches(text, "(\\w+):\"([^\"]*)\""))
            {
                // The |= keeps applying later pairs after an unknown key, and returns true if any
                // pair succeeded.
                changed |= Change(m.Groups[1].Value, m.Groups[2].Value);
            }
            return changed;
        }

        public void Delete()
        {
            entities.Remove(this);
        }
    }
}
