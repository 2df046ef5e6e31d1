/*
 * Pairs two strings: a timestamp and an event.
 */
namespace ZennedorApp
{
    public class JsonObjectsArchiveEvents
    {
        public string date_time { get; set; }
        /// <summary>
        /// The underscore is needed because event is a C# keyword.
        /// </summary>
        public string _event { get; set; }
    }
}
