/*
 * Holds one archive row where only volume is numeric; date_time, all_time and verify_time stay
 * strings.
 */
using System;

namespace ZennedorApp
{
    class JsonObjectsArchiveMonth
    {
        public String date_time { get; set; }
        public float volume { get; set; }
        public String all_time { get; set; }
        public String verify_time { get; set; }
    }
}
