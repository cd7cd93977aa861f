/*
 * Sends a fixed-format binary command to one voice device by publishing it on that device's MQTT
 * topic.
 */
using Zalvotia.Ics.SmartVoice.MqttKit;
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace Zalvotia.Ics.SmartVoice
{
    public interface ISmartVoiceService : ITransientDependency
    {
        Task SendAsync(string deviceNo, int node, int time);
    }

    public class SmartVoiceService : ISmartVoiceService
    {
        private readonly MyMqttClient _client;

        public SmartVoiceService(MyMqttClient client)
        {
            this._client = client;
        }

        public async Task SendAsync(string deviceNo, int node, int time)
        {
            var topic = "ics/voice/rep/v1/" + deviceNo;
            // Node 1 selects 0x81 and any other node 0x82; time is truncated to its low byte, so
            // 300 becomes 44.
            var data = new byte[]{0x0A, 0x00, 0x02, node == 1 ? (byte)0x81 : (byte)0x82, 0x01, (byte)time, 0x00, 0x00};
            await this._client.PublishAsync(topic, data);
        }
    }
}
