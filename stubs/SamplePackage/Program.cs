using System;
using System.IO;

// The stand-in server's sample package: it shows that it ran by adding a line to
// installed.log beside itself.
class Program
{
    static void Main()
    {
        string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
        File.AppendAllText(Path.Combine(dir, "installed.log"), "SampleSetup ran at " + DateTime.Now + Environment.NewLine);
    }
}
