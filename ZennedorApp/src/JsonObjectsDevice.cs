/*
 * Holds one device record: identifiers and dates as strings, counters and time values as ints, and
 * measured quantities mostly as floats.
 */
using System;

namespace ZennedorApp
{
    class JsonObjectsDevice
    {
        public String sn { get; set; }
        public String created_at { get; set; }
        public String last_connected { get; set; }
        public String device_type { get; set; }
        public String consumer_id { get; set; }
        public String size_type { get; set; }
        public String adapter_sn { get; set; }
        public String reg_date { get; set; }
        public float volume { get; set; }
        public float work_volume { get; set; }
        public int all_time { get; set; }
        public int bad_time { get; set; }
        public int verify_time { get; set; }
        public int battery_time { get; set; }
        public float correction { get; set; }
        public float z { get; set; }
        public float temperature { get; set; }
        /// <summary>
        /// pressure is an int while the other readings are floats, so fractional values cannot be
        /// stored here.
        /// </summary>
        public int pressure { get; set; }
        public float flow { get; set; }
        public String date_time { get; set; }
        /// <summary>
        /// time_zone is an int and gas_day a string; neither is checked or converted here.
        /// </summary>
        public int time_zone { get; set; }
        public String gas_day { get; set; }
        public float pc { get; set; }
        public float xa { get; set; }
        public float xy { get; set; }
    }
}
