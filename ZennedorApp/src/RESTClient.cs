using System.IO;
using System.Net;

namespace ZennedorApp
{
    /// <summary>
    /// Запрос GET к порталу завода Радан
    /// </summary>
    class RESTClient
    {
        /// <summary>
        /// Shared by all instances. Null means not logged in.
        /// </summary>
        public static string strKeyApi;

        public string endPoint { get; set; }

        public string makeRequest()
        {
            return Send(endPoint, "GET");
        }

        /// <summary>
        /// Тело ответа портала; при ошибке запроса - пустая строка
        /// </summary>
        public static string Send(string url, string method)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                // A POST is sent with an empty body.
                if (method == "POST") request.ContentLength = 0;

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException)
            {
                return "";
            }
        }
    }

    /// <summary>
    /// Запрос POST к порталу завода Радан
    /// </summary>
    class RESTPOST
    {
        public string endPoint { get; set; }

        public string makeRequest()
        {
            return RESTClient.Send(endPoint, "POST");
        }
    }
}
