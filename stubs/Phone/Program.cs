// The phone stand-in's program: starts the app on the stand-in phone, then runs the phone's typed
// commands, one a line, until its standard input ends.
//   --platform Android|iOS   the phone's platform (default Android)
//   --offline                start with no network
//   --data DIR               the app's data folder (default a folder under the system's temp folder)
//   --referrer TEXT          the install referrer that the Play service gives (default: a client error)
using System;
using Elrivan.Phone;

string platform = "Android", data = null, referrer = null;
bool offline = false;
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--platform": platform = args[++i]; break;
        case "--offline": offline = true; break;
        case "--data": data = args[++i]; break;
        case "--referrer": referrer = args[++i]; break;
        default: Console.Error.WriteLine($"unknown option: {args[i]}"); return 2;
    }
}

using var phone = Phone.Start(platform, offline, data, referrer);
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    phone.Do(line);
phone.Settle(5000);
return 0;
