/*
 * Serves a read-only web API: each GET route gets a scoped repository over the DB context and
 * returns its query result as JSON, keyed by a meter serial number or by a year and month.
 */
using Microsoft.EntityFrameworkCore;
using SyneLin.Data;
using SyneLin.Data.Repository;

var builder = WebApplication.CreateBuilder(args);

// только чтение: строки видов без отслеживания
builder.Services.AddDbContext<DB>(options => options
    .UseSqlServer(builder.Configuration.GetConnectionString("DB"))
    .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking));
builder.Services.AddScoped<IRepositopy, SqlRepository>();

var app = builder.Build();

app.MapGet("/uug", (IRepositopy repository) => repository.GetAllItems());
app.MapGet("/arcday/{sn}", (IRepositopy repository, string sn) => repository.GetArcDayItems(sn));
// The int constraints send a path with two integer segments here, while a single segment goes to
// the {sn} route above.
app.MapGet("/arcday/{year:int}/{month:int}", (IRepositopy repository, int year, int month) => repository.GetArcDayItemsMonth(year, month));
app.MapGet("/arcevent/{sn}", (IRepositopy repository, string sn) => repository.GetArcEventItems(sn));
app.MapGet("/arcmonth/{sn}", (IRepositopy repository, string sn) => repository.GetArcMonthItems(sn));

app.Run();
