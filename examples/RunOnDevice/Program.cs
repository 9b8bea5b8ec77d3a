// The start: does Android's part. Installs the Android part on the stand-in phone, launches it and
// hands the phone the console.
//   dotnet run --project examples/RunOnDevice -- [--data DIR] [--extra key=value] [--no-play-services]
using System;
using System.Collections.Generic;
using System.IO;
using StandIn;

var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".galrirex-phone");
var extras = new Dictionary<string, string>();
bool playServices = true;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--data") dataDir = args[++i];
    else if (args[i] == "--extra") { var pair = args[++i].Split('=', 2); extras[pair[0]] = pair[1]; }
    else if (args[i] == "--no-play-services") playServices = false;
}

var phone = new Phone(dataDir, playServices);
phone.Install(typeof(GalriRex.Droid.MainActivity).Assembly);
Console.Write(phone.Launch(extras));
phone.RunConsole(Console.In, Console.Out);
phone.Dispose();
