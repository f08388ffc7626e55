// Stands in for the back-office server the app talks to (not in the repo): its normal start,
// e.g. `dotnet run --project stubs/DraleLixServer`. The loggers read appsettings.json from the
// program's folder (AppContext.BaseDirectory); the web host (Urls) reads it from its content root,
// the working directory, so that is set to the program's folder too.

Directory.SetCurrentDirectory(AppContext.BaseDirectory);
DraleLixServer.DraleLixServerApp.Build(args).Run();
