/*
 * Tests the SmartVoice module against an in-process MQTT broker on loopback port 18831 that all
 * test instances share. Each instance hooks the broker to check credentials and to capture a
 * publish as its topic plus hex payload, then builds a host pointed at that port. The tests cover
 * registration, concurrent sends over one connection and plain text publishing.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Xunit;
using Zalvotia.Ics.SmartVoice.MqttKit;

namespace Zalvotia.Ics.SmartVoice.Tests
{
    public class SmartVoiceTests
    {
        static readonly MqttServer _broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint()
            .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(18831).Build());
        /// <summary>
        /// Static, so the broker starts once for the class, and every constructor waits on this
        /// task before building its host.
        /// </summary>
        static readonly Task _started = _broker.StartAsync();
        readonly TaskCompletionSource<string> _received = new();
        /// <summary>
        /// Counts down publishes, and the message that brings it to zero is captured, so the
        /// default of one captures the first.
        /// </summary>
        int _count = 1;
        IServiceProvider _services;

        public SmartVoiceTests()
        {
            // Accepts a connection only when the user name and password, concatenated, equal the
            // literal.
            _broker.ValidatingConnectionAsync += e => Task.FromResult(e.ReasonCode = e.UserName + e.Password == "icsvoice"
                ? MqttConnectReasonCode.Success : MqttConnectReasonCode.BadUserNameOrPassword);
            _broker.InterceptingPublishAsync += e => Task.FromResult(--_count == 0 && _received.TrySetResult(e.ApplicationMessage.Topic + " " + Convert.ToHexString(e.ApplicationMessage.Payload.FirstSpan)));
            _started.Wait();
            var builder = Host.CreateApplicationBuilder();
            builder.Configuration["SmartVoice:MqttConfig:Port"] = "18831";
            builder.Services.AddApplication<IcsSmartVoiceModule>();
            _services = builder.Build().Services;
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
            // The two sends below publish twice, so the second publish is the one captured.
            _count = 2;
            await Task.WhenAll(_services.GetRequiredService<ISmartVoiceService>().SendAsync("DEV001", node, 5), _services.GetRequiredService<ISmartVoiceService>().SendAsync("DEV001", node, 5));
            // The concurrent sends must reuse one connection.
            Assert.Single(await _broker.GetClientsAsync());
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
