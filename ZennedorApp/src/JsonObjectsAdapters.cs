/*
 * Carries one adapter record as settable public properties whose names keep a lowercase
 * underscored form. Timestamps such as created_at and last_connected stay strings, so any date
 * parsing is left to the code that reads them.
 */
using System;

namespace ZennedorApp
{
    public class JsonObjectsAdapters
    {
        public String sn { get; set; }
        public String created_at { get; set; }
        public String last_connected { get; set; }
        public String adapter_type { get; set; }
        public String sensor_sn { get; set; }
        public String sensor_type { get; set; }
        public int version { get; set; }
        public String ip { get; set; }
        public int port { get; set; }
        public int sending_frequency { get; set; }
        public int battery_time { get; set; }
        /// <summary>
        /// voltage is the only float here; the other numeric fields are ints.
        /// </summary>
        public float voltage { get; set; }
        public String date_time { get; set; }
        public String status { get; set; }
        public String status_updated_at { get; set; }
        public int rssi { get; set; }
        public String net_provider { get; set; }
    }
}
