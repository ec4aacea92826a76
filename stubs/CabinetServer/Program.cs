// Stand-in for the document-management server the app is a client of (the real server can't be had).
// Start: dotnet run --project stubs/CabinetServer -- --urls http://127.0.0.1:5080
CabinetServer.ServerHost.Build(args).Run();
