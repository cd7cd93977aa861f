using System;
using System.Buffers;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Xunit;
using Zalvotia.Ics.SmartVoice.MqttKit;

namespace Zalvotia.Ics.SmartVoice.Tests
{
    public class SmartVoiceTests : IAsyncLifetime
    {
        readonly TaskCompletionSource<string> _received = new();
        MqttServer _broker;
        IServiceProvider _services;

        public async Task InitializeAsync()
        {
            _broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(18831).Build());
            _broker.ValidatingConnectionAsync += e => Task.FromResult(e.ReasonCode = e.UserName + e.Password == "icsvoice"
                ? MqttConnectReasonCode.Success : MqttConnectReasonCode.BadUserNameOrPassword);
            _broker.InterceptingPublishAsync += e => Task.FromResult(_received.TrySetResult(e.ApplicationMessage.Topic + " " + Convert.ToHexString(e.ApplicationMessage.Payload.ToArray())));
            await _broker.StartAsync();
            var services = new ServiceCollection();
            var config = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            config["SmartVoice:MqttConfig:Port"] = "18831";
            services.AddSingleton<IConfiguration>(config);
            services.AddApplication<IcsSmartVoiceModule>();
            _services = services.BuildServiceProvider();
        }

        public Task DisposeAsync()
        {
            return _broker.StopAsync();
        }

        [Fact]
        public void ModuleRegistersServices()
        {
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
