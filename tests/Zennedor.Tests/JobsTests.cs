/*
 * End-to-end tests that run the importer against a portal data file and a database, then check its
 * console output, log file, per-table row counts, Excel reports and the SyneLin web API. The class
 * fixture shares one set of servers and one work folder across all tests. Each Run empties the
 * tables unless reset is false, so a test sees only the state its own runs leave.
 */
using System.IO.Compression;
using System.Text.Json;
using Xunit;

namespace Zennedor.Tests;

public class JobsTests : IClassFixture<Stands>
{
    readonly Stands stands;

    public JobsTests(Stands stands)
    {
        this.stands = stands;
    }

    /// <summary>
    /// Counts are taken in this fixed table order, which every expected array below follows.
    /// </summary>
    long[] Counts() =>
        new[] { "Consumers", "Devices", "Adapters", "ArcEvent", "ArcDay", "ArcMonth" }.Select(stands.Count).ToArray();

    [Fact]
    public void Import_CopiesThePortalIntoTheDatabase_AndLogs()
    {
        var output = stands.Run(Stands.Portal(3));

        Assert.Contains("API Tokien получен!", output);
        Assert.Contains("Обработано пользователей :2", output);
        Assert.Contains("Обработано счетчиков :3", output);
        Assert.Contains("Обработано адаптеров :3", output);
        Assert.Contains("зарегистр.событий счетчик №: M3 записей 1", output);
        Assert.Contains("суточного архива счетчик №: M3 записей 3", output);
        Assert.Contains("месячного архива счетчик №: M3 записей 1", output);
        // Three meters give 2 consumers, 3 devices, 3 adapters, 3 events (one each), 9 day rows
        // (three days each) and 3 month rows.
        Assert.Equal(new long[] { 2, 3, 3, 3, 9, 3 }, Counts());
        // The log must equal the console output except for the closing key prompt, which is
        // printed but not logged.
        Assert.Equal(output.Replace("Для завершения нажмите любую клавишу...\n", ""), File.ReadAllText(Path.Combine(stands.Work, "Log.txt")));

        // суточный архив M1 не читается: ключ сброшен, дальше запросы не идут и сообщают об ошибке входа
        var portal = (Dictionary<string, object>)Stands.Portal(2);
        // Replacing the whole days entry leaves M2 with no day archive and gives M1 a single
        // record whose volume is text, not a number.
        portal["days"] = new { M1 = new[] { new { date_time = DateTime.Now.ToString("s"), volume = "много" } } };
        output = stands.Run(portal);
        Assert.Contains("Ошибка десериализации объекта JSON:", output);
        Assert.Contains("Ошибка входа, проверьте аккаунт завода!", output);
    }

    [Fact]
    public void SecondImport_StoresNoArchiveRecordTwice_AndEmptiesTheLog()
    {
        var portal = Stands.Portal(2);
        stands.Run(portal);
        // With reset false the first run's rows stay, so the second run must store nothing new:
        // two meters times three archives gives six "записей 0" lines.
        var output = stands.Run(portal, reset: false);

        Assert.Equal(6, output.Split("записей 0").Length - 1);
        Assert.Equal(new long[] { 2, 2, 2, 2, 6, 2 }, Counts());
        // A single start line shows the log was emptied when this run began rather than appended
        // to.
        Assert.Single(File.ReadAllLines(Path.Combine(stands.Work, "Log.txt")), line => line == "Start ZennedorApp ...");
    }

    [Fact]
    public void ExcelReports_OneFilePerDay_WithTheDaysRows()
    {
        // With CountDayArc 2, reports are expected for today and yesterday but not for two days
        // back.
        stands.Run(Stands.Portal(2), new[] { ("CountDayArc", "2") });

        string Report(DateTime day) => Path.Combine(stands.Work, day.ToString("yyyy-MM-dd") + ".xlsx");
        Assert.True(File.Exists(Report(DateTime.Today.AddDays(-1))));
        Assert.False(File.Exists(Report(DateTime.Today.AddDays(-2))));
        // The .xlsx is opened as a zip: today's sheet has three rows, the header and one per
        // meter, and the legal consumer's title appears in the shared strings.
        using var report = ZipFile.OpenRead(Report(DateTime.Today));
        var sheet = new StreamReader(report.GetEntry("xl/worksheets/sheet1.xml")!.Open()).ReadToEnd();
        var strings = new StreamReader(report.GetEntry("xl/sharedStrings.xml")!.Open()).ReadToEnd();
        Assert.Equal(3, sheet.Split("<row ").Length - 1);
        Assert.Contains("<t>M2</t>", strings);
        Assert.Contains("<t>ООО Пекарня</t>", strings);
    }

    [Fact]
    public void Reglament_RunsOnceADay_FromTheTimer()
    {
        // Runs under a terminal with no users, a 3000 ms tick and HoursControl 0; the run lasts
        // until the Excel write plus two ticks, and exactly one scheduled pass must show in that
        // time.
        var output = stands.Run(Stands.Portal(2), new[] { ("HoursControl", "0"), ("intTimerTick", "3000"), ("CountDayArc", "1") },
            users: false, terminal: true);

        Assert.Contains("Нет информации в базе данных!", output);
        Assert.Single(output.Split("Start Reglament ...").Skip(1));
        // The day 40 days back is always in an earlier month, and yesterday is too on the first of
        // a month, so thisMonth is 2 or 1 and ArcDay holds twice that.
        var thisMonth = Stands.Days.Count(day => day.Month == DateTime.Today.Month);
        Assert.Equal(new long[] { 2, 2, 2, 2, 2 * thisMonth, 2 }, Counts());
        Assert.True(File.Exists(Path.Combine(stands.Work, DateTime.Today.ToString("yyyy-MM-dd") + ".xlsx")));
    }

    [Fact]
    public async Task SyneLin_ServesTheViews()
    {
        stands.Run(Stands.Portal(3));
        var port = Stands.FreePort();
        var folder = Stands.Output("SyneLin", "net10.0");
        var web = stands.Process("dotnet", $"SyneLin.dll --urls http://127.0.0.1:{port} --ConnectionStrings:DB \"{stands.SqlConnection};Encrypt=False\"", folder);
        // Reads server output until the listening line; at end of stream null becomes the matching
        // text, so the loop also stops.
        while (!(await web.StandardOutput.ReadLineAsync() ?? "Now listening").Contains("Now listening")) { }
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
        async Task<JsonElement[]> Get(string route) =>
            JsonDocument.Parse(await http.GetStringAsync(route)).RootElement.EnumerateArray().ToArray();

        // Serials are sorted before comparing so the check does not depend on the order the route
        // returns.
        Assert.Equal(new[] { "M1", "M2", "M3" }, (await Get("uug")).Select(row => row.GetProperty("sn").GetString()).Order());
        Assert.Equal(3, (await Get("arcday/M1")).Length);
        Assert.Single(await Get("arcevent/M2"));
        Assert.Single(await Get("arcmonth/M3"));
        var month = await Get($"arcday/{DateTime.Today.Year}/{DateTime.Today.Month}");
        // Expected rows are grouped by meter, then by day, for current-month days only, so the
        // route's rows must come in that order.
        var expected = new[] { "M1", "M2", "M3" }.SelectMany(sn => Stands.Days.Where(day => day.Month == DateTime.Today.Month).Select(day => (sn, day)));
        Assert.Equal(expected, month.Select(row => (row.GetProperty("sn").GetString()!, row.GetProperty("day_arc").GetDateTime())));
        web.Kill();
    }

    [Fact]
    public void Licence_WithoutKey_TenMetersAtMost()
    {
        var output = stands.Run(Stands.Portal(11));

        Assert.Contains("Версия не лицензионная. Вывод < 10 приборов!", output);
        Assert.Contains("Обработано счетчиков :10", output);
        Assert.Equal(10, stands.Count("Devices"));
    }

    [Fact]
    public void NothingImported_WithoutUsers_OrWithAWrongPortalAccount()
    {
        var output = stands.Run(Stands.Portal(2), users: false);
        Assert.Contains("Нет информации в базе данных!", output);
        Assert.Equal(new long[6], Counts());

        // A wrong portal password fails the login, and nothing is imported even though a user
        // exists.
        output = stands.Run(Stands.Portal(2), new[] { ("strPasswordRadan", "wrong") });
        Assert.Contains("Ошибка входа, проверьте аккаунт завода!", output);
        Assert.Equal(new long[6], Counts());
    }
}
