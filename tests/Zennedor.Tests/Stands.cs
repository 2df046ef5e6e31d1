/*
 * Test fixture that starts two servers once, a SqlServer process given the PostgreSQL connection
 * string and the RadanPortal process fed from portal.json, and copies the built ZennedorApp into a
 * temporary work folder. For each test, Run rewrites the database, the portal file and the app's
 * config, then runs the app under mono and returns its console output. Every started process is
 * tracked so Dispose can kill the ones still running and delete the work folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Xml.Linq;
using Npgsql;

namespace Zennedor.Tests;

/// <summary>
/// The SQL Server and portal stand-ins, started once, and ZennedorApp's output copied into a work folder.
/// PostgreSQL must be running (ZENNEDOR_PG or the role and database of .ci/run).
/// </summary>
public sealed class Stands : IDisposable
{
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);
    /// <summary>
    /// The build configuration is the name of the folder above the test output, e.g.
    /// bin/Debug/net10.0 gives Debug.
    /// </summary>
    static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
    public readonly string Postgres = Environment.GetEnvironmentVariable("ZENNEDOR_PG")
        ?? "Host=127.0.0.1;Username=zennedor;Password=zennedor;Database=zennedor_test";
    public readonly string Work = Directory.CreateTempSubdirectory("zennedor").FullName;
    public readonly int SqlPort = FreePort(), PortalPort = FreePort();
    readonly List<Process> processes = new();

    public Stands()
    {
        // Copies every file of the net48 build, so the app runs from the work folder where Run
        // writes its config and the app writes its log and reports.
        foreach (var file in Directory.GetFiles(Output("ZennedorApp", "net48")))
            File.Copy(file, Path.Combine(Work, Path.GetFileName(file)));
        // The portal file must exist before the portal server starts, because the server reads it
        // on each request.
        File.WriteAllText(PortalFile, "{}");
        // Start blocks until each server prints its ready prefix, so both are up before any test
        // runs.
        Start("SqlServer", $"{SqlPort} \"{Postgres}\"", "SqlServer:");
        Start("RadanPortal", $"{PortalPort} {PortalFile}", "RadanPortal:");
    }

    string PortalFile => Path.Combine(Work, "portal.json");

    public string SqlConnection => $"Data Source=127.0.0.1,{SqlPort};Initial Catalog=zennedor;User ID=sa;Password=sa";

    public static string Output(string project, string framework) =>
        Path.Combine(Root, project, "bin", Configuration, framework);

    /// <summary>Empties the database (one user unless told), serves the portal data and runs ZennedorApp.</summary>
    public string Run(object portal, (string Name, string Value)[]? settings = null, bool users = true, bool reset = true, bool terminal = false)
    {
        // With reset, all seven tables are truncated with identities restarted, then one admin
        // user is inserted unless users is false.
        if (reset)
        {
            Sql("TRUNCATE dbo.Users, dbo.Consumers, dbo.Devices, dbo.Adapters, dbo.ArcEvent, dbo.ArcDay, dbo.ArcMonth RESTART IDENTITY"
                + (users ? "; INSERT INTO dbo.Users (login) VALUES ('admin')" : ""));
        }
        File.WriteAllText(PortalFile, JsonSerializer.Serialize(portal));
        var config = XDocument.Load(Path.Combine(Root, "ZennedorApp", "App.config"));
        var values = new Dictionary<string, string>
        {
            ["strBaseURL"] = $"http://127.0.0.1:{PortalPort}/api/",
            ["Connect_str"] = SqlConnection,
        };
        // Per-test settings override the two defaults or add names; only names that already exist
        // as setting elements in App.config are written, and others are ignored.
        foreach (var (name, value) in settings ?? []) values[name] = value;
        foreach (var setting in config.Descendants("setting").Where(s => values.ContainsKey((string)s.Attribute("name")!)))
            setting.Element("value")!.Value = values[(string)setting.Attribute("name")!];
        // Saved as ZennedorApp.exe.config beside the exe; old reports are then deleted so a test
        // sees only this run's files.
        config.Save(Path.Combine(Work, "ZennedorApp.exe.config"));
        foreach (var report in Directory.GetFiles(Work, "*.xlsx")) File.Delete(report);

        var program = terminal ? Process("script", "-qefc \"mono ZennedorApp.exe\" /dev/null", Work) : Process("mono", "ZennedorApp.exe", Work);
        if (!terminal)
        {
            // Output is read to the end before waiting, so the child cannot block on a full pipe.
            var output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            return output;
        }
        // в терминале: Console.ReadKey ждет, работает таймер; клавиша после первого регламента и ещё двух тактов
        var text = new System.Text.StringBuilder();
        var reading = Task.Run(() =>
        {
            // A background task copies output one char at a time under a lock, because the loop
            // below polls the text while it grows.
            for (int c; (c = program.StandardOutput.Read()) >= 0;) lock (text) text.Append((char)c);
        });
        // Waits at most 90 s for the Excel write message, then two ticks more (6 s for a 3000
        // tick), before sending a key.
        var deadline = DateTime.Now.AddSeconds(90);
        while (!Output(text).Contains("Запись файла Excel") && DateTime.Now < deadline) Thread.Sleep(200);
        // Terminal mode needs intTimerTick among the settings, otherwise this lookup throws.
        Thread.Sleep(2 * int.Parse(values["intTimerTick"]));
        program.StandardInput.Write("q");
        program.StandardInput.Flush();
        // If the app is still running 30 s after the key, its process tree is killed; reading.Wait
        // returns once the stream ends.
        if (!program.WaitForExit(30_000)) program.Kill(true);
        reading.Wait();
        return Output(text);
    }

    static string Output(System.Text.StringBuilder text)
    {
        lock (text) return text.ToString();
    }

    public object? Sql(string sql)
    {
        using var connection = new NpgsqlConnection(Postgres);
        connection.Open();
        return new NpgsqlCommand(sql, connection).ExecuteScalar();
    }

    /// <summary>
    /// PostgreSQL returns count(*) as bigint, hence the cast to long.
    /// </summary>
    public long Count(string table) => (long)Sql($"SELECT count(*) FROM dbo.{table}")!;

    /// <summary>Portal data: two consumers, meters M1..Mn with adapters, archives dated relative to today.</summary>
    public static object Portal(int meters)
    {
        // For 3 meters: serials M1..M3, adapters AM1..AM3, consumers alternating C1, C2, C1, and
        // volumes 100, 101, 102.
        var sns = Enumerable.Range(1, meters).Select(i => "M" + i).ToList();
        string Date(DateTime date) => date.ToString("yyyy-MM-ddTHH:mm:ss");
        var now = Date(DateTime.Now);
        return new Dictionary<string, object>
        {
            ["email"] = "user@example.com",
            ["password"] = "secret",
            ["consumers"] = new object[]
            {
                new { id = "C1", is_legal = false, name = "Иван", surname = "Петров", date_time = now },
                new { id = "C2", is_legal = true, legal_title = "ООО Пекарня", date_time = now },
            },
            ["gas_sensors"] = sns.Select((sn, i) => new
            {
                sn, consumer_id = "C" + (i % 2 + 1), adapter_sn = "A" + sn, volume = 100 + i,
                created_at = now, last_connected = now, reg_date = now, date_time = now,
            }),
            ["gas_adapters"] = sns.Select(sn => new { sn = "A" + sn, sensor_sn = sn, battery_time = 1400, date_time = now }),
            ["events"] = sns.ToDictionary(sn => sn, sn => new[] { new Dictionary<string, object> { ["date_time"] = now, ["event"] = "Вскрытие" } }),
            ["days"] = sns.ToDictionary(sn => sn, sn => Days.Select((day, i) => new { date_time = Date(day), volume = 10.5 * i })),
            ["months"] = sns.ToDictionary(sn => sn, sn => new[] { new { date_time = Date(DateTime.Today.AddDays(1 - DateTime.Today.Day)), volume = 5 } }),
        };
    }

    /// <summary>Days of each meter's day archive: one in an earlier month, yesterday and today.</summary>
    public static readonly DateTime[] Days = { DateTime.Today.AddDays(-40), DateTime.Today.AddDays(-1), DateTime.Today };

    public Process Process(string file, string arguments, string folder)
    {
        var info = new ProcessStartInfo(file, arguments)
        {
            WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
        };
        // All streams except error are redirected without a shell, and LANG is set to a UTF-8
        // locale for the Cyrillic output.
        info.Environment["LANG"] = "C.UTF-8";
        var process = System.Diagnostics.Process.Start(info)!;
        processes.Add(process);
        return process;
    }

    void Start(string stand, string arguments, string ready)
    {
        var folder = Output(Path.Combine("stubs", stand), "net10.0");
        var process = Process("dotnet", $"{stand}.dll {arguments}", folder);
        // Reads lines until one starts with the ready prefix; if output ends first, it throws.
        for (var line = ""; !line.StartsWith(ready);)
            line = process.StandardOutput.ReadLine() ?? throw new InvalidOperationException(stand + " did not start");
    }

    public static int FreePort()
    {
        // Binding port 0 lets the OS pick a free loopback port, which is read and then released
        // for the caller to use.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Walks up parent folders until one holds Zennedor.slnx; TrimEnd removes a trailing slash so
    /// GetDirectoryName moves up one level.
    /// </summary>
    static string FindRoot(string folder) =>
        File.Exists(Path.Combine(folder, "Zennedor.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/'))!);

    public void Dispose()
    {
        // Only processes still running are killed, together with their children, before the work
        // folder is removed.
        foreach (var process in processes.Where(p => !p.HasExited)) process.Kill(true);
        Directory.Delete(Work, true);
    }
}
