using System;
using System.Threading.Tasks;
using MQTTnet;
using Volo.Abp.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Zalvotia.Ics.SmartVoice.MqttKit
{
    public class MyMqttClient : ITransientDependency
    {
        private readonly MqttConfig _config;
        static IMqttClient _client;
        public MyMqttClient(IOptions<MqttConfig> config)
        {
            _config = config.Value;
            _client = new MqttClientFactory().CreateMqttClient();
        }

        /// <summary>
        ///  连接mqtt
        /// </summary>
        private async Task ConnectAsync()
        {
            if (!_client.IsConnected)
            {
                var options = new MqttClientOptionsBuilder()
                    .WithTcpServer(_config.Server, _config.Port)
                    .WithCredentials(_config.UserName, _config.Password)
                    .Build();
                await _client.ConnectAsync(options);
            }
        }
        /// <summary>
        /// 发布主题
        /// </summary>
        /// <param name="topic">主题</param>
        /// <param name="payload">信息内容</param>
        public async Task<MqttClientPublishResult> PublishAsync(string topic, string payload)
        {
            await ConnectAsync();
            return await _client.PublishStringAsync(topic, payload);
        }

        /// <summary>
        /// 发布主题
        /// </summary>
        public async Task<MqttClientPublishResult> PublishAsync(string topic, byte[] payload)
        {
            await ConnectAsync();
            return await _client.PublishBinaryAsync(topic, payload);
        }
    }
}
