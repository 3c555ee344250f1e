// A small replacement for Discord.Addons.Interactive, which NuGet doesn't serve here: only the members EntityModule calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Channels;
using System.Threading.Tasks;
using Discord.Commands;
using Discord.WebSocket;

namespace Discord.Addons.Interactive
{
    /// <summary>
    /// Collects the invoking user's messages in the invoking channel only while a command runs, and
    /// NextMessageAsync returns the next one, or null after timeout. The pager is edited on ◀ and ▶
    /// reactions to its message only.
    /// </summary>
    public class InteractiveBase : ModuleBase<SocketCommandContext>
    {
        public static TimeSpan timeout = TimeSpan.FromSeconds(15);
        Channel<SocketMessage> _messages = Channel.CreateUnbounded<SocketMessage>();

        Task Collect(SocketMessage message)
        {
            if (message.Author.Id == Context.User.Id && message.Channel.Id == Context.Channel.Id)
            {
                _messages.Writer.TryWrite(message);
            }
            return Task.CompletedTask;
        }

        protected override void BeforeExecute(CommandInfo command)
        {
            Context.Client.MessageReceived += Collect;
        }

        protected override void AfterExecute(CommandInfo command)
        {
            Context.Client.MessageReceived -= Collect;
        }

        public async Task<SocketMessage> NextMessageAsync()
        {
            var read = _messages.Reader.ReadAsync().AsTask();
            return await Task.WhenAny(read, Task.Delay(timeout)) == read ? read.Result : null;
        }

        public async Task<IUserMessage> PagedReplyAsync(PaginatedMessage pager, bool fromSourceUser)
        {
            var pages = pager.Pages.ToList();
            int page = 0;
            Embed Build() => new EmbedBuilder { Title = pager.Title, Color = pager.Color, Description = pages[page].ToString() }
                .WithFooter($"Page {page + 1}/{pages.Count}").Build();

            var message = await ReplyAsync("", false, Build());
            Context.Client.ReactionAdded += async (cached, channel, reaction) =>
            {
                int next = page + (reaction.Emote.Name == "▶" ? 1 : reaction.Emote.Name == "◀" ? -1 : pages.Count);
                if (cached.Id == message.Id && (!fromSourceUser || reaction.UserId == Context.User.Id) && next >= 0 && next < pages.Count)
                {
                    page = next;
                    await message.ModifyAsync(m => m.Embed = Build());
                }
            };
            await message.AddReactionsAsync(new[] { new Emoji("◀"), new Emoji("▶") });
            return message;
        }
    }

    public class PaginatedMessage
    {
        public IEnumerable<object> Pages;
        public string Title;
        public Color Color;
        public PaginatedAppearanceOptions Options;
    }

    public class PaginatedAppearanceOptions
    {
        public static PaginatedAppearanceOptions Default = new PaginatedAppearanceOptions();
    }
}
