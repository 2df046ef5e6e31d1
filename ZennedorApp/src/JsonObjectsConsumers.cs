/*
 * Holds one consumer record; apart from the is_legal flag every field, id included, is a string,
 * so phone, inn and date values keep their text form.
 */
using System;

namespace ZennedorApp
{
    class JsonObjectsConsumers
    {
        public String id { get; set; }
        public bool is_legal { get; set; }
        public String personal_account { get; set; }
        public String legal_title { get; set; }
        public String legal_address { get; set; }
        public String inn { get; set; }
        public String name { get; set; }
        public String surname { get; set; }
        public String address { get; set; }
        public String apartment_number { get; set; }
        public String phone { get; set; }
        public String email { get; set; }
        public String date_time { get; set; }
    }
}
