// Stand-in for the SPIn cloud REST API and its Dejavoo terminals: Sale, Void and Settle over HttpListener.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace SpinProxy;

public sealed class SpinProxy : IDisposable
{
    private sealed record Sale(string Tpn, decimal Total)
    {
        public bool Closed { get; set; }
    }

    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, string> _authKeys;
    private readonly Dictionary<string, Sale> _sales = [];

    /// <summary>What the terminal's customer prompt adds as tip, and its surcharge, in percent of the amount.</summary>
    public decimal TipPercent { get; set; }
    public decimal FeePercent { get; set; }
    public List<(string Action, JsonObject Body)> Requests { get; } = [];

    public SpinProxy(string url, Dictionary<string, string> authKeysByTpn)
    {
        _authKeys = authKeysByTpn;
        _listener.Prefixes.Add(url.TrimEnd('/') + "/");
        _listener.Start();
        _ = Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
            var body = JsonNode.Parse(await new StreamReader(context.Request.InputStream).ReadToEndAsync()) as JsonObject ?? [];
            var action = context.Request.Url!.AbsolutePath.Split('/').Last();
            Console.WriteLine($"{action} {body.ToJsonString()}");
            JsonObject answer;
            lock (_sales)
            {
                Requests.Add((action, body));
                answer = Answer(action, body);
            }
            var bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    private JsonObject Answer(string action, JsonObject request)
    {
        var tpn = (string?)request["Tpn"] ?? "";
        if (!_authKeys.TryGetValue(tpn, out var authKey) || authKey != (string?)request["Authkey"])
        {
            return General("2", "Unknown Tpn or wrong Authkey");
        }
        var referenceId = (string?)request["ReferenceId"] ?? "";
        switch (action)
        {
            case "Sale":
                var amount = (decimal?)request["Amount"] ?? 0;
                if (amount <= 0 || _sales.ContainsKey(referenceId))
                {
                    return General("1", amount <= 0 ? "Amount must be above 0" : "ReferenceId was used before");
                }
                var tip = Math.Round(amount * TipPercent / 100, 2);
                var fee = Math.Round(amount * FeePercent / 100, 2);
                _sales[referenceId] = new Sale(tpn, amount + tip + fee);
                var answer = General("0", "Approved");
                answer["Amounts"] = new JsonObject { ["TotalAmount"] = amount + tip + fee, ["Amount"] = amount, ["TipAmount"] = tip, ["FeeAmount"] = fee };
                answer["AuthCode"] = _sales.Count.ToString("D6");
                answer["ReferenceId"] = referenceId;
                return answer;
            case "Void":
                if (!_sales.TryGetValue(referenceId, out var sale) || sale.Tpn != tpn || sale.Closed)
                {
                    return General("1", "No open sale with this ReferenceId");
                }
                sale.Closed = true;
                return General("0", "Voided");
            case "Settle":
                var open = _sales.Values.Where(s => s.Tpn == tpn && !s.Closed).ToList();
                open.ForEach(s => s.Closed = true);
                return General("0", $"Settled {open.Count} sales, total {open.Sum(s => s.Total)}");
            default:
                return General("2", "Unknown request " + action);
        }
    }

    private static JsonObject General(string resultCode, string message) =>
        new() { ["GeneralResponse"] = new JsonObject { ["ResultCode"] = resultCode, ["Message"] = message } };

    public void Dispose() => _listener.Close();
}
