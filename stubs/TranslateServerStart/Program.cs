// Start of the stand-in for the Google and Bing translation services (../TranslateServer.cs), so the
// translator can be tried against it: dotnet run --project stubs/TranslateServerStart -- PORT CLIENT_ID SECRET
using System;
using WindowsPhoneCommands.Tests;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: TranslateServerStart PORT BING_CLIENT_ID BING_SECRET");
            return 2;
        }

        using (var server = new TranslateServer(args[1], args[2], int.Parse(args[0])))
        {
            server.Start();
            Console.WriteLine("Google URL:          " + server.GoogleUrl);
            Console.WriteLine("Google JSON field:   translatedText");
            Console.WriteLine("Bing token URL:      " + server.TokenUrl);
            Console.WriteLine("Bing translate URL:  " + server.TranslateUrl);
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
        }
        return 0;
    }
}
