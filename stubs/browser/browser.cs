// Stand-in for the phone's web browser, which can't be had here: it records each URL it is asked
// to open, one line each, in the file named by BROWSER_LOG (else on standard output).
using System;
using System.IO;

static class Browser
{
    static void Main(string[] args)
    {
        string line = "open " + string.Join(" ", args) + Environment.NewLine;
        string log = Environment.GetEnvironmentVariable("BROWSER_LOG");
        if (string.IsNullOrEmpty(log))
            Console.Write(line);
        else
            File.AppendAllText(log, line);
    }
}
