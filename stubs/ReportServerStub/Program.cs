// Stand-in for the report server: starts the in-memory stand-in (see StubServer).
// Usage: dotnet run --project stubs/ReportServerStub -- --urls http://127.0.0.1:5080
ReportServerStub.StubServer.Create(args).Run();
