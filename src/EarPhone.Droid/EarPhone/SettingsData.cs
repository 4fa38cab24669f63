/*
 * Four on/off device settings grouped as one value type.
 */
namespace EarPhone
{
    public struct SettingsData
    {
        public bool lightSensor;
        public bool touch;
        public bool autoShutdown;
        public bool alwaysOn;
    }

}
