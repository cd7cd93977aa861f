/*
 * Publishes text or binary payloads to an MQTT broker through one client shared by every instance
 * of this class. Each publish first makes sure the shared client is connected, using the injected
 * broker settings, then sends the payload on the given topic.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using Volo.Abp.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Zalvotia.Ics.SmartVoice.MqttKit
{
    public class MyMqttClient : ITransientDependency
    {
        private readonly MqttConfig _config;
        /// <summary>
        /// Static, so all transient instances reuse one connection.
        /// </summary>
        static readonly IMqttClient _client = new MqttClientFactory().CreateMqttClient();
        /// <summary>
        /// Lets only one caller at a time connect the shared client.
        /// </summary>
        static readonly SemaphoreSlim _lock = new(1, 1);
        public MyMqttClient(IOptions<MqttConfig> config)
        {
            _config = config.Value;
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
                await _lock.WaitAsync();
                try
                {
                    // Checked again under the lock so callers that waited while another connected
                    // do not connect twice.
                    if (!_client.IsConnected)
                    {
                        await _client.ConnectAsync(options);
                    }
                }
                finally
                {
                    _lock.Release();
                }
            }
        }
        /// <summary>
        /// 发布主题
        /// </summary>
        /// <param name="topic">主题</param>
        /// <param name="payload">信息内容</param>
        public async Task<MqttClientPublishResult> PublishAsync(string topic, string payload)
        {
            // Connects on first use; later calls go straight to publishing.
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
