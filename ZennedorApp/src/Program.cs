/*
 * Runs a console service that copies consumers, gas sensors, adapters and their event, day and
 * month archives from a web portal into SQL Server, and writes daily Excel reports. Main does one
 * full load at start-up, then a timer repeats the load once a day for the current month. LoadAll
 * logs in, fetches each object list and passes each item to a Record* method that calls a stored
 * procedure. RecordDevice then pulls that device's archives through the Load*Archive methods. All
 * of these share one data adapter, one error builder and static date and counter fields, so they
 * expect to run one call at a time.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Data.SqlClient;



namespace ZennedorApp
{
    partial class Program
    {

        /// <summary>
        /// The adapter and StringBuilder are shared by every database method; each method replaces
        /// SelectCommand before Fill, and each catch block clears sbsql after logging it.
        /// </summary>
        static DB db = new DB();
        static SqlDataAdapter adapter = new SqlDataAdapter();
        static StringBuilder sbsql = new StringBuilder();
     
        /// <summary>
        /// System.Timers.Timer takes its interval in milliseconds, so the setting is read in those
        /// units; ticks run on thread-pool threads, apart from the console thread.
        /// </summary>
        static System.Timers.Timer timer = new System.Timers.Timer(Properties.Settings.Default.intTimerTick);

        static string licenseChars = "qw7e2rtpa9sdfz5xc8vb_t1-yu4ion3m@.gh6jklюйбцьуткиемнсгчшящзфхэжыдвлаопр";
        static string licenseTable = "E2RON3MGH6KLXC8V71YU4I9STPAQWJDFZ5BTYRV2ZWPSQUN7VDG3H1WR8XC9AL648";
        /// <summary>
        /// The cap on how many devices LoadAll records; LoadAll raises it to the full device count
        /// only when the license or trial test passes, and otherwise leaves it at its current
        /// value.
        /// </summary>
        static int deviceLimit = 10;
        /// <summary>
        /// Starts at launch time and is raised by LoadDayArchive to the latest day-archive
        /// timestamp seen; LoadAll compares it against trialEndDate.
        /// </summary>
        static DateTime lastArchiveDate = DateTime.Now;
        static readonly DateTime trialEndDate = new DateTime(2021, 9, 1);

        /// <summary>
        /// The date range used by RecordDevice for archive requests; LoadAll must set these before
        /// any device is recorded.
        /// </summary>
        static string dateStart;
        static string dateEnd;
        /// <summary>
        /// A single counter shared by the consumer, adapter and archive loops; each loop resets it,
        /// so its value is only meaningful right after the loop that set it.
        /// </summary>
        static int countRecords;
        /// <summary>
        /// Devices get their own counter because recording a device runs the archive loaders, which
        /// reset countRecords in the middle of the device loop.
        /// </summary>
        static int countDevices;
        /// <summary>
        /// Set to true once the daily report run has written its files, and cleared by
        /// OnTimerElapsed before the control hour, so the run happens once per day.
        /// </summary>
        static bool reportWritten;
        /// <summary>
        /// Stays false until the first successful log write, so WriteLog empties an existing log
        /// file once per process start.
        /// </summary>
        static bool logStarted;

        static void Main(string[] args)
        {
      
            WriteMessage("Start ZennedorApp ...");
            // The initial load runs synchronously before the timer starts, so the first tick
            // cannot overlap it.
            RunInitial();
            // Запустить задачу на таймере
            timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerElapsed);
            timer.Start();
            Console.WriteLine("Для завершения нажмите любую клавишу...");
            // Blocks the main thread to keep the process alive while timer ticks do the work.
            Console.ReadKey();
            timer.Stop();
        }

        /// <summary>
        /// Rebuilds the current month's range on each tick and, once the control hour is reached,
        /// reloads everything and writes the reports.
        /// </summary>
        private static void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            //запуск по регламенту
            DateTime DtStart;
            DateTime DtEnd;
            DateTime dateTimeNOW = DateTime.Now;
            // Example: on any day in March, DtStart is March 1, and April 1 minus one day gives
            // DtEnd as March 31.
            DtStart = new DateTime(dateTimeNOW.Year, dateTimeNOW.Month, 1);
            dateStart = DtStart.ToShortDateString();
            DtEnd = DtStart.AddMonths(1);
            DtEnd = DtEnd.AddDays(-1);
            dateEnd = DtEnd.ToShortDateString();

            // Runs only at or after HoursControl and only if today's run has not yet succeeded;
            // the non-short-circuit & gives the same result as && here.
            if (dateTimeNOW.Hour >= Properties.Settings.Default.HoursControl & !reportWritten)
            {
                WriteMessage("Start Reglament ...");
                LoadAll(dateStart, dateEnd);


                int i = 0;

                int count = Properties.Settings.Default.CountDayArc;
                // Clamps the number of report days to 1..10; for example, 15 becomes 10, and 0 or
                // -3 becomes 1.
                if (count > 10) count = 10;
                if (count <= 0) count = 1;

                while (i < count)
                {
                    //формирование файла Excel
                    reportWritten = WriteExcelReport(dateTimeNOW.AddDays(-i));
                    WriteMessage("Запись файла Excel: " + dateTimeNOW.AddDays(-i).ToShortDateString());
                    i += 1;
                }

            }

            // Before the control hour, the flag is reset so that the run repeats after the hour on
            // each new day.
            if (dateTimeNOW.Hour < Properties.Settings.Default.HoursControl) { reportWritten = false; }

        }

      
        /// <summary>
        /// Returns true only when the query returns at least one row; an SqlException is turned
        /// into a logged multi-line report and a false result.
        /// </summary>
        static bool CheckDatabase(string strSQL)
        {

            DataTable table = new DataTable();


            SqlCommand sql = new SqlCommand(strSQL, db.GetConnection());

            adapter.SelectCommand = sql;
            try
            {
                adapter.Fill(table);
                if (table.Rows.Count > 0)
                {

                    WriteMessage("Подключение к базе данных успешно выполнено!");
                    return (true);

                }
                else
                {
                    WriteMessage("Нет информации в базе данных!");
                    return (false);
                }
            }
            catch (SqlException ex)
            {

                // Each error in the exception's collection is added with its message, line, source
                // and procedure, and the whole text is logged once.
                for (int i = 0; i < ex.Errors.Count; i++)
                {
                    sbsql.Append("Код #" + i.ToString() + "\n" +
                        "Сообщение: " + ex.Errors[i].Message + "\n" +
                        "Номер строки: " + ex.Errors[i].LineNumber.ToString() + "\n" +
                        "Источник: " + ex.Errors[i].Source + "\n" +
                        "Процедура: " + ex.Errors[i].Procedure + "\n");
                }
                WriteMessage(sbsql.ToString());
                sbsql.Clear();
                return (false);
            }

        }

        /// <summary>
        /// Requests an API token and stores it in the shared RESTClient.strKeyApi, which every
        /// later portal call reads.
        /// </summary>
        static void Login()
        {

            // URL For Login and get Key
            string strUrl = Properties.Settings.Default.strBaseURL + "login?email=" + Properties.Settings.Default.strUserRadan + "&password=" + Properties.Settings.Default.strPasswordRadan;

            RESTPOST CL = new RESTPOST();
            CL.endPoint = strUrl;
            string strResponse = CL.makeRequest();
            try
            {
                // The response is read dynamically; if parsing throws, the token is cleared so
                // that the callers' null checks skip portal requests.
                var response = JsonConvert.DeserializeObject<dynamic>(strResponse);
                RESTClient.strKeyApi = response.api_token;
                WriteMessage("Подключение к порталу завода Радан успешно выполнено!");
            }

            catch (Exception er)
            {
                WriteMessage("Ошибка десериализации объекта JSON:" + er.Message);
                RESTClient.strKeyApi = null;
            }
            // The null check also covers a response that parsed but gave no api_token value.
            if (RESTClient.strKeyApi == null)
                WriteMessage("Ошибка входа, проверьте аккаунт завода!");
            else
                WriteMessage("API Tokien получен!");

        }
        /// <summary>
        /// Stores one device via dbo.RecordDevice and, once the procedure returns a row, loads that
        /// device's archives for the range in dateStart/dateEnd.
        /// </summary>
        static string RecordDevice(JsonObjectsDevice JsonOD)
        {
            // "0" is the value returned on SQL errors, and LoadAll does not count it.
            string ret = "0";
            string json = JsonConvert.SerializeObject(JsonOD); //JsonOD может быть любым объектом
            string strSN = JsonOD.sn.ToString();
            // get rowid
            DataTable table = new DataTable();

            SqlCommand sql = new SqlCommand("EXEC dbo.RecordDevice @uJson", db.GetConnection());
            sql.Parameters.Add("@uJson", SqlDbType.NVarChar, 4000);
            sql.Parameters["@uJson"].Value = json;

            adapter.SelectCommand = sql;

            try
            {
                adapter.Fill(table);

                var rows = table.AsEnumerable().ToArray();
                // An empty result set makes rows[0] throw an exception that is not an
                // SqlException, so it reaches the catch-all in LoadAll and ends the device loop.
                var item = rows[0];
                ret = item.ItemArray[0].ToString();


                // Archive loading runs only after a successful insert, because an SqlException
                // above jumps past this line.
                LoadDeviceArchives(JsonOD.sn, dateStart, dateEnd);
            }

            catch (SqlException ex)
            {

                WriteMessage("Ошибка входа, проверьте аккаунт завода!" + ex.Message);
                return ret;

            }

            return ret;


        }
        /// <summary>
        /// Same pattern as RecordConsumer: the adapter is serialized to JSON, passed to
        /// dbo.RecordAdapters, and the first cell of the first row is returned as a string, or "0"
        /// on an SQL error.
        /// </summary>
        static string RecordAdapter(JsonObjectsAdapters JsonOD)
        {
            string ret = "0";
            string json = JsonConvert.SerializeObject(JsonOD);

            // get rowid
            DataTable table = new DataTable();

            SqlCommand sql = new SqlCommand("EXEC dbo.RecordAdapters @uJson", db.GetConnection());
            sql.Parameters.Add("@uJson", SqlDbType.NVarChar, 4000);
            sql.Parameters["@uJson"].Value = json;

            adapter.SelectCommand = sql;


            try
            {
                adapter.Fill(table);

                var rows = table.AsEnumerable().ToArray();
                var item = rows[0];
                ret = item.ItemArray[0].ToString();
            }

            catch (SqlException ex)
            {

                for (int i = 0; i < ex.Errors.Count; i++)
                {
                    sbsql.Append("Код #" + i.ToString() + "\n" +
                        "Сообщение: " + ex.Errors[i].Message + "\n" +
                        "Номер строки: " + ex.Errors[i].LineNumber.ToString() + "\n" +
                        "Источник: " + ex.Errors[i].Source + "\n" +
                        "Процедура: " + ex.Errors[i].Procedure + "\n");
                }
                WriteMessage(sbsql.ToString());
                sbsql.Clear();

            }
            return ret;
        }

        /// <summary>
        /// Passes the consumer as JSON to dbo.RecordConsumer and returns the first cell of the
        /// first row; LoadAll counts any value other than "0".
        /// </summary>
        static string RecordConsumer(JsonObjectsConsumers JsonOD)
        {
            string ret = "0";
            string json = JsonConvert.SerializeObject(JsonOD); //JsonOD может быть любым объектом

            // get rowid
            DataTable table = new DataTable();

            SqlCommand sql = new SqlCommand("EXEC dbo.RecordConsumer @uJson", db.GetConnection());
            sql.Parameters.Add("@uJson", SqlDbType.NVarChar, 4000);
            sql.Parameters["@uJson"].Value = json;

            adapter.SelectCommand = sql;

            try
            {
                adapter.Fill(table);

                var rows = table.AsEnumerable().ToArray();
                var item = rows[0];
                ret = item.ItemArray[0].ToString();

            }

            catch (SqlException ex)
            {

                for (int i = 0; i < ex.Errors.Count; i++)
                {
                    sbsql.Append("Код #" + i.ToString() + "\n" +
                        "Сообщение: " + ex.Errors[i].Message + "\n" +
                        "Номер строки: " + ex.Errors[i].LineNumber.ToString() + "\n" +
                        "Источник: " + ex.Errors[i].Source + "\n" +
                        "Процедура: " + ex.Errors[i].Procedure + "\n");
                }
                WriteMessage(sbsql.ToString());
                sbsql.Clear();

            }

            return ret;
        }


        /// <summary>
        /// Loads the event, day and month archives in that order; each loader resets countRecords,
        /// so each message reports only that loader's count.
        /// </summary>
        static void LoadDeviceArchives(string SnDevice, string DtStart, string DtEnd)
        {

          
            //Запрос данных с завода
            //Регистр.событий
            string strtime = DateTime.Now.ToString();
            LoadEventArchive(SnDevice, DtStart, DtEnd);
            WriteMessage(strtime + " Обработано записей зарегистр.событий счетчик №: " + SnDevice + " записей " + countRecords.ToString());

            //    АРХИВ дней
            LoadDayArchive(SnDevice, DtStart, DtEnd);
            WriteMessage(strtime + " Обработано записей суточного архива счетчик №: " + SnDevice + " записей " + countRecords.ToString());

            //    АРХИВ месяцев
            LoadMonthArchive(SnDevice, DtStart, DtEnd);
            WriteMessage(strtime + " Обработано записей месячного архива счетчик №: " + SnDevice + " записей " + countRecords.ToString());
        }

        /// <summary>
        /// Fetches event archive entries for one device and date range and inserts each one; the
        /// count covers only inserts whose procedure result was not "0".
        /// </summary>
        static void LoadEventArchive(string sn, string Dstart, string Dend)
        {
      
            countRecords = 0;

            if (RESTClient.strKeyApi != null)
            {
                RESTClient CL = new RESTClient();
                CL.endPoint = Properties.Settings.Default.strBaseURL + "devices/gas_sensors/archives/events?api_token=" + RESTClient.strKeyApi + "&sn=" + sn + "&start=" + Dstart + "&end=" + Dend + "&count=";
                string strResponse = CL.makeRequest();

                // Responses of 10 characters or fewer, such as an empty JSON array "[]", are
                // treated as having no data and are skipped.
                if (strResponse.Length > 10)
                {
                    //не могу обработать event-сделаем замену на _event
                    strResponse = strResponse.Replace("event", "_event");

                    // выполняем код, который может привести к ошибке
                    try
                    {
                        var events = JsonConvert.DeserializeObject<List<JsonObjectsArchiveEvents>>(strResponse);
                        for (int i = 0; i < events.Count; i++)
                        {
                            string jobject = JsonConvert.SerializeObject(events[i]);


                            string retR = InsertArchiveRecord("EXEC dbo.InsJsonArcEvent_NOTEXISTS @uJson, @usn", jobject, sn);
                            if (retR != "0")
                            {
                                countRecords += 1;
                            }

                        }
                    }
                    // обработка ошибки
                    catch (Exception er)
                    {
                        WriteMessage("Ошибка десериализации объекта JSON:" + er.Message);
                        // Any failure here clears the shared token, so the remaining loaders for
                        // this device and for later devices log the login error until LoadAll logs
                        // in again.
                        RESTClient.strKeyApi = null;
                    }
                }
            }

            else
                WriteMessage("Ошибка входа, проверьте аккаунт завода!");
        }

        /// <summary>
        /// Same flow as LoadEventArchive for day records; it also moves lastArchiveDate forward to
        /// the latest date_time seen.
        /// </summary>
        static void LoadDayArchive(string sn, string Dstart, string Dend)
        {
            
            countRecords = 0;
            if (RESTClient.strKeyApi != null)
            {
                RESTClient CL = new RESTClient();

                CL.endPoint = Properties.Settings.Default.strBaseURL + "devices/gas_sensors/archives/days?api_token=" + RESTClient.strKeyApi + "&sn=" + sn + "&start=" + Dstart + "&end=" + Dend + "&count=";

                string strResponse = CL.makeRequest();



                if (strResponse.Length > 10)
                {
                    // выполняем код, который может привести к ошибке
                    try
                    {
                        var days = JsonConvert.DeserializeObject<List<JsonObjectsArchiveDay>>(strResponse);


                        for (int i = 0; i < days.Count; i++)
                        {
                            string jobject = JsonConvert.SerializeObject(days[i]);
                            string retR = InsertArchiveRecord("EXEC dbo.InsJsonArcDay_NOTEXISTS @uJson, @usn", jobject, sn);
                            if (retR != "0")
                            {
                                countRecords += 1;
                            }
                            // DateTime.Parse uses the current culture; a value it cannot parse
                            // throws into the catch below, which clears the token.
                            if (DateTime.Parse(days[i].date_time) > lastArchiveDate) lastArchiveDate = DateTime.Parse(days[i].date_time);
                        }
                    }
                    // обработка ошибки
                    catch (Exception er)
                    {
                        WriteMessage("Ошибка десериализации объекта JSON:" + er.Message);
                        RESTClient.strKeyApi = null;
                    }
                }
            }
            else
                WriteMessage("Ошибка входа, проверьте аккаунт завода!");
        }

        /// <summary>
        /// Same flow as LoadDayArchive but against the months endpoint and
        /// dbo.InsJsonArcMonth_NOTEXISTS; month entries are read with the same
        /// JsonObjectsArchiveDay type.
        /// </summary>
        static void LoadMonthArchive(string sn, string Dstart, string Dend)
        {
          
            countRecords = 0;
            if (RESTClient.strKeyApi != null)
            {
                RESTClient CL = new RESTClient();

                CL.endPoint = Properties.Settings.Default.strBaseURL + "devices/gas_sensors/archives/months?api_token=" + RESTClient.strKeyApi + "&sn=" + sn + "&start=" + Dstart + "&end=" + Dend + "&count=";

                string strResponse = CL.makeRequest();

                if (strResponse.Length > 10)
                {
                    // выполняем код, который может привести к ошибке
                    try
                    {
                        var months = JsonConvert.DeserializeObject<List<JsonObjectsArchiveDay>>(strResponse);


                        for (int i = 0; i < months.Count; i++)
                        {
                            string jobject = JsonConvert.SerializeObject(months[i]);
                            string retR = InsertArchiveRecord("EXEC dbo.InsJsonArcMonth_NOTEXISTS @uJson, @usn", jobject, sn);
                            if (retR != "0")
                            {
                                countRecords += 1;
                            }

                        }
                    }
                    // обработка ошибки
                    catch (Exception er)
                    {
                        WriteMessage("Ошибка десериализации объекта JSON:" + er.Message);
                        RESTClient.strKeyApi = null;
                    }
                }
            }
            else
                WriteMessage("Ошибка входа, проверьте аккаунт завода!");
        }

        static string InsertArchiveRecord(string strSQL, string jobject, string sn)
        {
            string ret = "0";

            // get rowid
            DataTable table = new DataTable();

            SqlCommand sql = new SqlCommand(strSQL, db.GetConnection());
            sql.Parameters.Add("@uJson", SqlDbType.NVarChar, 4000);
            sql.Parameters["@uJson"].Value = jobject;
            // The NChar parameter is added without a size, so its length follows the value it is
            // given.
            sql.Parameters.Add("@usn", SqlDbType.NChar);
            sql.Parameters["@usn"].Value = sn;


            adapter.SelectCommand = sql;

            try
            {
                adapter.Fill(table);

                var rows = table.AsEnumerable().ToArray();
                var item = rows[0];
                ret = item.ItemArray[0].ToString();


            }

            catch (SqlException ex)
            {

                for (int i = 0; i < ex.Errors.Count; i++)
                {
                    sbsql.Append("Код #" + i.ToString() + "\n" +
                        "Сообщение: " + ex.Errors[i].Message + "\n" +
                        "Номер строки: " + ex.Errors[i].LineNumber.ToString() + "\n" +
                        "Источник: " + ex.Errors[i].Source + "\n" +
                        "Процедура: " + ex.Errors[i].Procedure + "\n");
                }
                WriteMessage(sbsql.ToString());
                sbsql.Clear();


            }

            return ret;
        }


        /// <summary>
        /// Stores the range in the shared date fields for RecordDevice, logs in, then processes
        /// consumers, devices and adapters in separate try blocks, so a failure in one list does
        /// not stop the others.
        /// </summary>
        static void LoadAll(string Dstart, string Dend)
        {
            dateEnd = Dend;
            dateStart = Dstart;
            //вход на портал
            Login();

            // Without a token, nothing is fetched; Login has already logged why.
            if (RESTClient.strKeyApi != null)
            {
                RESTClient CL = new RESTClient();

                //Объекты пользователей
                CL.endPoint = Properties.Settings.Default.strBaseURL + "consumers/?api_token=" + RESTClient.strKeyApi + "&short_format=&consumer_id=&size_type=&sn=";
                try
                {
                    var consumers = JsonConvert.DeserializeObject<List<JsonObjectsConsumers>>(GetResponse(CL));
                    countRecords = 0;
                    for (int i = 0; i < consumers.Count; i++)
                    {
                        var item = consumers[i];
                        string retR = RecordConsumer(item);
                        if (retR != "0")
                        {
                            countRecords += 1;
                        }
                    }
                    WriteMessage("Обработано пользователей :" + countRecords.ToString());

                }
                catch (Exception er)
                {
                    WriteMessage("Ошибка сериализации пользователей :" + er.Message);
                }


                //Объекты счетчиков
                CL.endPoint = Properties.Settings.Default.strBaseURL + "devices/gas_sensors?api_token=" + RESTClient.strKeyApi;
                try
                {
                    var devices = JsonConvert.DeserializeObject<List<JsonObjectsDevice>>(GetResponse(CL));

                    // All devices are recorded when the key matches the login or lastArchiveDate
                    // is still on or before trialEndDate; lastArchiveDate is updated only while
                    // devices are recorded below, so this call uses the value left by earlier
                    // loads.
                    if (CheckLicense(Properties.Settings.Default.strUserRadan, Properties.Settings.Default.KeyLicense) || lastArchiveDate <= trialEndDate) deviceLimit = devices.Count; else WriteMessage("Версия не лицензионная. Вывод < 10 приборов!");

                    countDevices = 0;
                    // Both bounds are needed because deviceLimit can be larger than the number of
                    // devices returned.
                    for (int i = 0; i < deviceLimit && i < devices.Count; i++)
                    {
                        var item = devices[i];
                        string retR = RecordDevice(item);
                        if (retR != "0")
                        {
                            countDevices += 1;
                        }
                    }
                    WriteMessage("Обработано счетчиков :" + countDevices.ToString());

                }
                catch (Exception er)
                {
                    WriteMessage("Ошибка сериализации счетчиков :" + er.Message);
                }


                //Объекты Адаптеров
                CL.endPoint = Properties.Settings.Default.strBaseURL + "devices/gas_adapters?api_token=" + RESTClient.strKeyApi + "&short_format=&sn=";
                try
                {
                    var adapters = JsonConvert.DeserializeObject<List<JsonObjectsAdapters>>(GetResponse(CL));
                    countRecords = 0;
                    for (int i = 0; i < adapters.Count; i++)
                    {
                        var item = adapters[i];
                        string retR = RecordAdapter(item);
                        if (retR != "0")
                        {
                            countRecords += 1;
                        }
                    }
                    WriteMessage("Обработано адаптеров :" + countRecords.ToString());

                }
                catch (Exception er)
                {
                    WriteMessage("Ошибка сериализации адаптеров :" + er.Message);
                }
            }

        }

        /// <summary>
        /// Первичная загрузка данных при запуске
        /// </summary>
        static void RunInitial()
        {
            //Проверка наличия пользователей

            string strSQL = "SELECT * FROM  dbo.Users";
            // The full load runs only when dbo.Users returns at least one row, which also shows
            // that the database connection works.
            if (CheckDatabase(strSQL))
            {
                //Заполним дату расчета
                dateStart = "2015-01-01";
                DateTime dateTimeNOW = DateTime.Now;
                dateEnd = dateTimeNOW.ToShortDateString();
                LoadAll(dateStart, dateEnd);


                int i = 0;
                //Кол-во дней выборки
                int count = Properties.Settings.Default.CountDayArc;
                // The same 1..10 clamp and day-by-day report loop that OnTimerElapsed uses.
                if (count > 10) count = 10;
                if (count <= 0) count = 1;

                while (i < count)
                {
                    //формирование файла Excel
                    reportWritten = WriteExcelReport(dateTimeNOW.AddDays(-i));
                    WriteMessage("Запись файла Excel: " + dateTimeNOW.AddDays(-i).ToShortDateString());
                    i += 1;
                }

            }

        }


        /// <summary>
        /// Issues the request and returns the raw response text; LoadAll passes it straight to the
        /// JSON deserializer.
        /// </summary>
        static string GetResponse(RESTClient rCl)
        {
            string strResponse = rCl.makeRequest();

            return strResponse;

        }
        /// <summary>
        /// Отправка сообщений о работе системы
        /// </summary>
        /// <param name="messText"></param>
        static async Task WriteMessage(string messText)
        {
            // Console output comes first, so a message still appears even when the log write
            // fails.
            Console.WriteLine(messText);
            await WriteLog(messText);
        }


        static async Task WriteLog(string mess)
        {

            // The setting is joined directly to "Log.txt", so it must end with a path separator.
            string LogFile = Properties.Settings.Default.PathLoglApp + "Log.txt";

            if (File.Exists(LogFile))
            {
                // выполняем код, который может привести к ошибке
                try
                {
                    //обнулить лог-файл
                    if (!logStarted) File.WriteAllText(LogFile, string.Empty);

                    DateTime modification = File.GetLastWriteTime(LogFile);
                    // The log is also emptied on the 1st of a month when its last write was before
                    // today, so the first message that day starts a fresh log.
                    if (modification < DateTime.Today & DateTime.Now.Day == 1) File.WriteAllText(LogFile, string.Empty);

                    using (StreamWriter sw = new StreamWriter(LogFile, true))
                    {
                        sw.Write(mess + "\n");
                        sw.Close();
                        logStarted = true;
                    }
                }
                // обработка ошибки
                catch (Exception e)
                {
                    Console.WriteLine("Исключение: " + e.Message);
                }
            }
            else
            {
                // выполняем код, который может привести к ошибке
                try
                {

                    // AppendAllText creates the file when it is missing; logStarted is then set so
                    // that the start-up clearing is not applied to this new file.
                    File.AppendAllText(LogFile, mess + "\n");
                    logStarted = true;
                }
                // обработка ошибки
                catch (Exception e)
                {
                    Console.WriteLine("Исключение: " + e.Message);
                }
            }
        }
        /// <summary>
        /// Проверка лицензии - ключ 
        /// </summary>
        /// <param name="login"></param>
        /// <param name="codeLicense"></param>
        /// <returns></returns>
        static bool CheckLicense(string login, string codeLicense)
        {

            bool ret = false;

            login = login.ToLower();

            int l, q, z;

            string valueS;
            // The login length picks a character from licenseChars, and that character's position
            // in licenseTable selects the first 5-character group.
            string symbol = licenseChars[login.Length].ToString().ToUpper();
            z = licenseTable.IndexOf(symbol);
            valueS = licenseTable.Substring(z, 5) + "-";
            // The table is doubled in the static field before indexing at l + z, so offsets past
            // its original end still fall inside the string; the doubling stays in the field for
            // later calls.
            licenseTable = licenseTable + licenseTable;

            q = licenseChars.IndexOf(symbol);

            for (z = 1; z <= 35; z++)
            {
                // Doubling the login whenever z reaches its length keeps login[z] in range for all
                // 35 positions, however short the login is.
                if (z == login.Length) login += login;
                symbol = login[z].ToString().ToUpper();
                l = licenseChars.IndexOf(symbol);
                valueS = valueS + licenseTable.Substring(l + z, 1);

                // A dash follows every fifth character except the 35th, so the key has eight
                // groups of 5 characters separated by 7 dashes, 47 characters in all.
                if ((z % 5 == 0) & z != 35) valueS += "-";

            }

            if (codeLicense == valueS) ret = true;

            return ret;
        }

    }

}
