/*
 * Starts the bot. It builds a socket client, a command service and a DI container that holds both
 * plus the role and save services, then loads saved data and registers the assembly's command
 * modules. Messages from non-bot users that begin with "!" are dispatched to the commands, and the
 * error reason of any failed result is posted back to the same channel. StartAsync returns after
 * login and start, so callers such as tests can keep driving the returned client, while Main then
 * waits forever.
 */
using System;
using System.Threading.Tasks;
using Discord;
using Discord.Commands;
using Discord.Net.Rest;
using Discord.WebSocket;
using EmberBot.Services;
using Microsoft.Extensions.DependencyInjection;

namespace EmberBot
{
    public class Program
    {
        public static async Task Main()
        {
            await StartAsync(message => Console.Out.WriteLineAsync(message.ToString()));
            // A delay of -1 never ends, which keeps the process alive while the client runs in the
            // background.
            await Task.Delay(-1);
        }

        public static async Task<DiscordSocketClient> StartAsync(Func<LogMessage, Task> log)
        {
            var config = new DiscordSocketConfig { GatewayIntents = GatewayIntents.AllUnprivileged | GatewayIntents.MessageContent };
            string api = Environment.GetEnvironmentVariable("DISCORD_API");
            if (api != null)
            {
                config.RestClientProvider = url => DefaultRestClientProvider.Instance(api + "/api/v10/");
                config.GatewayHost = api.Replace("http", "ws");
            }
            var client = new DiscordSocketClient(config);
            // Async run mode runs command bodies off the gateway handler, so a command that waits
            // for later messages doesn't block delivery of those messages.
            var commands = new CommandService(new CommandServiceConfig { DefaultRunMode = RunMode.Async });
            var services = new ServiceCollection().AddSingleton(client).AddSingleton(commands)
                .AddSingleton<RoleService>().AddSingleton<SaveLoadService>().BuildServiceProvider();
            client.Log += log;
            commands.Log += log;
            // Loading happens before login, so saved roles and entities are in place before the
            // first command can arrive.
            services.GetRequiredService<SaveLoadService>().Load();
            await commands.AddModulesAsync(typeof(Program).Assembly, services);

            client.MessageReceived += async message =>
            {
                if (message is SocketUserMessage userMessage && !message.Author.IsBot && message.Content.StartsWith("!"))
                {
                    var context = new SocketCommandContext(client, userMessage);
                    // Argument position 1 skips the "!" prefix.
                    var result = await commands.ExecuteAsync(context, 1, services);
                    if (!result.IsSuccess)
                    {
                        await context.Channel.SendMessageAsync(result.ErrorReason);
                    }
                }
            };

            await client.LoginAsync(TokenType.Bot, Environment.GetEnvironmentVariable("DISCORD_TOKEN"));
            await client.StartAsync();
            return client;
        }
    }
}
