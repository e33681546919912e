// Stand-in for the CAD program ZWCAD.exe, which is not rebuilt: it appends the command line it was
// given to ZWCAD.log in its own folder and exits.
using System;
using System.IO;

static class Program
{
    static void Main()
    {
        var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZWCAD.log");
        File.AppendAllText(log, Environment.CommandLine + Environment.NewLine);
    }
}
