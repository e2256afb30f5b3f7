// Stand-in for the app's own web API (not served here): starts the server from the command line (--urls, --seed).
namespace LanrinexApi;

public static class Program
{
    public static void Main(string[] args)
    {
        string Arg(string name, string fallback) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;
        using var server = ApiServer.Start(Arg("--urls", "http://127.0.0.1:5080"), Arg("--seed", null));
        Console.WriteLine($"Lanrinex stand-in API listening on {server.BaseAddress} (Ctrl+C to stop)");
        server.WaitForShutdownAsync().GetAwaiter().GetResult();
    }
}
