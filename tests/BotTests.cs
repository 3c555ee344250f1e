/*
 * Tests the real bot end to end against the local DiscordServer. The static constructor seeds
 * database.json, starts the server, points the bot at it and waits for the guild to sync. Each
 * test then posts lines as owner (id 10, the guild owner) or as member (id 11, holding role 300
 * "Scribe") and checks the bot's printed output. All tests share one bot, one entity list and one
 * role list, so tests that add Scribe remove it again afterwards.
 */
using System;
using System.IO;
using System.Threading;
using Discord;
using Discord.Addons.Interactive;
using EmberBot;
using EmberBot.Services;
using EmberBot.Wiki;
using Xunit;

public class BotTests
{
    static string errors = "";

    static BotTests()
    {
        // Role 999 exists only in this file, and Save later expects to find it, which shows that
        // Load ran at startup.
        File.WriteAllText("database.json", "{\"roles\":[999],\"entities\":[]}");
        DiscordServer.Start("http://127.0.0.1:5079");
        Environment.SetEnvironmentVariable("DISCORD_API", "http://127.0.0.1:5079");
        Environment.SetEnvironmentVariable("DISCORD_TOKEN", "MTAwMDAwMDAwMDAwMDAwMDAx.Gdummy.dummydummydummydummydummydummydummy0");
        var client = Program.StartAsync(message =>
        {
            if (message.Severity <= LogSeverity.Error || message.Exception != null)
            {
                errors += message;
            }
            return Console.Out.WriteLineAsync(message.ToString());
        }).Result;
        // Waits up to 20 seconds for guild 100 from the READY payload to sync, so that member
        // roles and role names are known before any test runs.
        SpinWait.SpinUntil(() => client.GetGuild(100)?.IsSynced == true, 20000);
    }

    static string Say(string line)
    {
        DiscordServer.Post(line);
        return Next();
    }

    static string Next()
    {
        // Waits up to 10 seconds for the next printed output. errors is checked first, so a logged
        // exception is reported in place of a bare timeout.
        bool sent = DiscordServer.sent.TryTake(out string text, 10000);
        Assert.Equal("", errors);
        Assert.True(sent);
        return text;
    }

    [Fact]
    public void Create()
    {
        Assert.Contains("\"title\":\"Grim\"", Say("owner: !Create Grim npc"));
        Assert.Contains("Type not found.", Say("owner: !Create Imp dragon"));
    }

    [Fact]
    public void Select()
    {
        var entity = new Npc { name = "Sela" };
        Assert.Contains("Now provide", Say($"owner: !Select {entity.id}"));
        // The reply to the Select prompt sets both fields through the key:"value" form.
        Assert.Contains("\"description\":\"Old\"", Say("owner: name:\"Selma\" desc:\"Old\""));
        // No output is awaited for this line.
        DiscordServer.Post("owner: deselect");
        // A zero timeout makes the stub's NextMessageAsync return null at once, so the later
        // "!Select x" is not taken as input for this selection. The sleep gives that wait time to
        // end.
        InteractiveBase.timeout = TimeSpan.Zero;
        Say($"owner: !Select {entity.id}");
        Thread.Sleep(1000);
        Assert.Contains("The given ID is not valid.", Say("owner: !Select x"));
        // The name is still Selma, which shows that nothing after the first selection changed the
        // entity.
        Assert.Equal("Selma", entity.name);
    }

    [Fact]
    public void Delete()
    {
        var entity = new Npc { name = "Dell" };
        Assert.Contains("Removed succesfully.", Say($"owner: !Delete {entity.id}"));
        // FindObject gives null once the entity is deleted, and a second delete gets the not-found
        // reply.
        Assert.Null(Entity.FindObject(entity.id));
        Assert.Contains("No entity's with the given id exists.", Say($"owner: !Delete {entity.id}"));
    }

    [Fact]
    public void Change()
    {
        var entity = new Quest { name = "Chase" };
        Assert.Contains("\"description\":\"Long\"", Say($"owner: !Change {entity.id} desc Long"));
        Assert.Contains("Couldn't find", Say($"owner: !Change {entity.id} size Big"));
        // An empty quoted name is refused, so the name stays Chase.
        Assert.Contains("Couldn't find", Say($"owner: !Change {entity.id} name \"\""));
        Assert.Equal("Chase", entity.name);
    }

    [Fact]
    public void Lookup()
    {
        var entity = new Npc { name = "Luke" };
        // The lookup matches "luke" case-insensitively, and the owner's reply includes the id.
        Assert.Contains(entity.id.ToString(), Say("owner: !Lookup luke"));
        Assert.DoesNotContain("ID:", Say("member: !Lookup Luke"));
    }

    [Fact]
    public void ListAll()
    {
        // Adds enough entities that the listing spans at least two pages.
        for (int i = 0; i < 8; i++)
        {
            new Quest { name = "Page" + i };
        }
        Assert.Contains("Page 1/", Say("owner: !ListAll"));
        // The stub pager adds ◀ and then ▶, and the server prints each one as a bot reaction.
        Assert.Equal("bot +◀", Next());
        Assert.Equal("bot +▶", Next());
        // "owner +▶" reacts to the last bot message, which is the pager, so the edited embed moves
        // to page 2.
        Assert.Contains("Page 2/", Say("owner +▶"));
    }

    [Fact]
    public void AddRole()
    {
        // member already holds Scribe (300), but it is not yet a permitted role.
        Assert.Contains("You lack", Say("member: !Create Imp npc"));
        Assert.Contains("Scribe added succesfully.", Say("owner: !AddRole Scribe"));
        Assert.Contains("\"title\":\"Imp\"", Say("member: !Create Imp npc"));
        Assert.Contains("added already", Say("owner: !AddRole Scribe"));
        // Removing the role restores the shared list for the other tests.
        Say("owner: !RemoveRole Scribe");
    }

    [Fact]
    public void RemoveRole()
    {
        Say("owner: !AddRole Scribe");
        Assert.Contains("Scribe removed succesfully.", Say("owner: !RemoveRole Scribe"));
        // Once Scribe is removed, member is refused again.
        Assert.Contains("You lack", Say("member: !Delete x"));
        Assert.Contains("isn't allowed anyways", Say("owner: !RemoveRole Scribe"));
    }

    [Fact]
    public void ListRoles()
    {
        Say("owner: !AddRole Scribe");
        Assert.Contains("Scribe", Say("owner: !ListRoles"));
        Say("owner: !RemoveRole Scribe");
    }

    [Fact]
    public void Save()
    {
        var entity = new Quest { name = "Keep" };
        Say("owner: !AddRole Scribe");
        Assert.Contains("Saved succesfully", Say("owner: !Save"));
        Say("owner: !RemoveRole Scribe");
        var roles = new RoleService();
        new SaveLoadService(roles).Load();
        // 999 comes from the seed file and 300 was added before saving. A fresh RoleService
        // loading both shows they were read back from the file, and the later removal was not
        // saved.
        Assert.Equal(new ulong[] { 999, 300 }, roles.roles);
        // Load replaces Entity.entities, yet an entity with the same id is found and has type
        // Quest because type names were stored in the JSON.
        Assert.IsType<Quest>(Entity.FindObject(entity.id));
    }
}
