/*
 * Registers the SmartVoice module, then sends once using the three command-line arguments: a
 * device id and two integers.
 */
#:project ../src/Zalvotia.Ics.SmartVoice.csproj
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Zalvotia.Ics.SmartVoice;

var builder = Host.CreateApplicationBuilder();
builder.Services.AddApplication<IcsSmartVoiceModule>();
await builder.Build().Services.GetRequiredService<ISmartVoiceService>().SendAsync(args[0], int.Parse(args[1]), int.Parse(args[2]));
