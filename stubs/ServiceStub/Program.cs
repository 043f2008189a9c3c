// Stand-in for the server that answers Server/IsService, which is not to be had here.
// Usage: dotnet run --project stubs/ServiceStub -- http://127.0.0.1:PORT/ NAME
using System;
using System.Threading;
using ServiceStub;

using (new ServiceStubServer(args[0], args[1]))
{
    Console.WriteLine($"Answering Server/IsService for '{args[1]}' at {args[0]} until stopped.");
    Thread.Sleep(Timeout.Infinite);
}
