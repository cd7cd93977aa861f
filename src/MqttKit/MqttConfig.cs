/*
 * Holds the MQTT broker address, port and credentials bound from configuration.
 */
namespace Zalvotia.Ics.SmartVoice.MqttKit
{
    public class MqttConfig
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
