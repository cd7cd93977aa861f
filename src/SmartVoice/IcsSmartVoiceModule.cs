/*
 * Registers broker settings for the MQTT client by binding the SmartVoice:MqttConfig configuration
 * section to MqttConfig during service setup.
 */
using Zalvotia.Ics.SmartVoice.MqttKit;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.SmartVoice
{
    public class IcsSmartVoiceModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            var configuration = context.Services.GetConfiguration();

            Configure<MqttConfig>(configuration.GetSection("SmartVoice:MqttConfig"));
        }

    }
}
