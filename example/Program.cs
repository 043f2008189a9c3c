/*
 * Parses the INI file named in the first argument and echoes it to the console, prints a
 * fingerprint built from the network interfaces, then looks for a free TCP port starting at the
 * second argument.
 */
using System;
using Evvovik.Configuration.Ini;
using Evvovik.HardwareInfo;
using Evvovik.Net;
using Evvovik.Threading;
using Thinktecture.Net.NetworkInformation.Adapters;

// Usage: dotnet run --project example -- example/sample.ini 8080
var ini = new IniParser().Parse(args[0]);
new IniWriter().Write(ini, Console.Out);

Console.WriteLine("Hardware fingerprint: " + new HardwareFingerprint(new NetworkInterfaceInformationAdapter()).Fingerprint);

var portInfo = new PortInfo(new SocketFactory(), new ThreadingUtility());
Console.WriteLine("Next free TCP port from " + args[1] + ": " + await portInfo.GetNextFreePort(int.Parse(args[1])));
