/*
 * Alarm clock entry held as public fields: label, ring tone, hour and minutes, repeat rule,
 * switches and identifiers.
 */
namespace ZALRELIN.Device.Base {
    public class BaseAlarmClockRecord : DataRecord {
        public string label;
        public string ringTone;
        public bool enabled;
        public int hour;
        public int minutes;
        public AlarmRepeats repeat;
        public bool vibrate;
        public bool snooze;
        public int id;
        public string uid;
    }
}
