// Stand-in for the SPIn cloud: starts SpinProxy from the command line and runs until stopped.
// SpinProxy --urls http://127.0.0.1:PORT --terminal TPN:AUTHKEY [--terminal ...] [--tip-percent N] [--fee-percent N]
var url = "";
var terminals = new Dictionary<string, string>();
decimal tipPercent = 0, feePercent = 0;
for (var i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--urls": url = args[i + 1]; break;
        case "--terminal": var pair = args[i + 1].Split(':', 2); terminals[pair[0]] = pair[1]; break;
        case "--tip-percent": tipPercent = decimal.Parse(args[i + 1]); break;
        case "--fee-percent": feePercent = decimal.Parse(args[i + 1]); break;
    }
}
using var proxy = new SpinProxy.SpinProxy(url, terminals) { TipPercent = tipPercent, FeePercent = feePercent };
Console.WriteLine($"SpinProxy listening on {url}");
Thread.Sleep(Timeout.Infinite);
