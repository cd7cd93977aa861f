using System;
using System.Buffers;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Xunit;
using Zalvotia.Ics.SmartVoice.MqttKit;

namespace Zalvotia.Ics.SmartVoice.Tests
{
    public class SmartVoiceTests : IAsyncLifetime
    {
        readonly TaskCompletionSource<string> _received = new TaskCompletionSource<string>();
        MqttServer _broker;
        IServiceProvider _services;

        public async Task InitializeAsync()
        {
            _broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(18831).Build());
            _broker.ValidatingConnectionAsync += e => Task.FromResult(e.ReasonCode = e.UserName + e.Password == "usersecret"
                ? MqttConnectReasonCode.Success : MqttConnectReasonCode.BadUserNameOrPassword);
            _broker.InterceptingPublishAsync += e => Task.FromResult(_received.TrySetResult(e.ApplicationMessage.Topic + " " + Convert.ToHexString(e.ApplicationMessage.Payload.ToArray())));
            await _broker.StartAsync();
            var services = new ServiceCollection();
            services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["SmartVoice:MqttConfig:Server"] = "localhost",
                ["SmartVoice:MqttConfig:Port"] = "18831",
                ["SmartVoice:MqttConfig:UserName"] = "user",
                ["SmartVoice:MqttConfig:Password"] = "secret",
            }).Build());
            services.AddApplication<IcsSmartVoiceModule>();
            _services = services.BuildServiceProvider();
        }

        public Task DisposeAsync()
        {
            return _broker.StopAsync();
        }

        [Fact]
        public void ModuleBindsConfigAndRegistersServices()
        {
            var config = _services.GetRequiredService<IOptions<MqttConfig>>().Value;
            Assert.Equal(("localhost", 18831, "user", "secret"), (config.Server, config.Port, config.UserName, config.Password));
            Assert.IsType<SmartVoiceService>(_services.GetRequiredService<ISmartVoiceService>());
        }

        [Theory]
        [InlineData(1, "81")]
        [InlineData(2, "82")]
        public async Task SendAsyncPublishesVoiceFrame(int node, string nodeByte)
        {
            await _services.GetRequiredService<ISmartVoiceService>().SendAsync("DEV001", node, 5);
            Assert.Equal($"ics/voice/rep/v1/DEV001 0A0002{nodeByte}01050000", await _received.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task PublishAsyncConnectsWithCredentialsAndSendsText()
        {
            await _services.GetRequiredService<MyMqttClient>().PublishAsync("ics/test", "hello");
            Assert.Equal("ics/test 68656C6C6F", await _received.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }
    }
}
