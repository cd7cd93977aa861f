#:project ../src/Zalvotia.Ics.SmartVoice.csproj
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Zalvotia.Ics.SmartVoice;

var services = new ServiceCollection();
services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddJsonFile(Path.GetFullPath("appsettings.json")).Build());
services.AddApplication<IcsSmartVoiceModule>();
await services.BuildServiceProvider().GetRequiredService<ISmartVoiceService>().SendAsync(args[0], int.Parse(args[1]), int.Parse(args[2]));
