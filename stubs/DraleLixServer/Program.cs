// Stands in for the back-office server the app talks to (not in the repo): its normal start,
// e.g. `dotnet run --project stubs/DraleLixServer`. The loggers read appsettings.json from the
// working directory, so it is the program's own directory.

Directory.SetCurrentDirectory(AppContext.BaseDirectory);
DraleLixServer.DraleLixServerApp.Build(args).Run();
