/*
 * Holds one archive row: a date_time string plus six float readings, with no parsing or
 * validation.
 */
using System;

namespace ZennedorApp
{
    class JsonObjectsArchiveDay
    {
        public String date_time { get; set; }
        public float pressure { get; set; }
        public float correction { get; set; }
        public float volume { get; set; }
        public float work_volume { get; set; }
        public float temperature { get; set; }
        public float max_flow { get; set; }
    }
}
