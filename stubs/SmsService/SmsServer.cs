// STAND-IN for the SMS web service that DraleRel's SMSSoapClient calls: a small SOAP 1.2 server
// (HttpListener on 127.0.0.1) answering SendV2. It checks the licence number and password it was
// started with, keeps a balance of messages, prints each message with its recipients, and answers
// Result and the SMSCount left.
// Usage: mono SmsService.exe <port> <licenceNo> <password> <balance>
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace SmsService;

public sealed class SmsServer : IDisposable
{
    private const string Ns = "http://GaldeRel.no/WebServices";
    private readonly HttpListener _listener = new();
    private readonly string _licenceNo;
    private readonly string _password;

    public SmsServer(int port, string licenceNo, string password, int balance)
    {
        _licenceNo = licenceNo;
        _password = password;
        Balance = balance;
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        Task.Run(Serve);
    }

    public int Balance { get; private set; }

    /// <summary>
    /// Each message sent, as "recipients: text".
    /// </summary>
    public List<string> Sent { get; } = new();

    public static void Main(string[] args)
    {
        using var server = new SmsServer(int.Parse(args[0]), args[1], args[2], int.Parse(args[3]));
        Console.WriteLine($"SMS service listening on http://127.0.0.1:{args[0]}/");
        Thread.Sleep(Timeout.Infinite);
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
            catch (Exception)
            {
                return;
            }
            Answer(context);
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var request = XDocument.Load(context.Request.InputStream);
        string Field(string name) => request.Descendants(XName.Get(name, Ns)).FirstOrDefault()?.Value ?? string.Empty;
        var recipients = request.Descendants(XName.Get("recipients", Ns)).Elements().Select(x => x.Value).ToList();

        string result;
        lock (Sent)
        {
            if (Field("licenceNo") != _licenceNo) result = "LicenceNoNotValid";
            else if (Field("password") != _password) result = "WrongPassword";
            else if (recipients.Count == 0) result = "NothingToSend";
            else if (Balance < recipients.Count) result = "BalanceToLow";
            else
            {
                Balance -= recipients.Count;
                Sent.Add($"{string.Join(", ", recipients)}: {Field("message")}");
                Console.WriteLine($"SMS to {Sent[Sent.Count - 1]}");
                result = "OK";
            }
        }

        var reply = Encoding.UTF8.GetBytes(
            "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\"><s:Body>" +
            $"<SendV2Response xmlns=\"{Ns}\"><SendV2Result><Result>{result}</Result><SMSCount>{Balance}</SMSCount></SendV2Result></SendV2Response>" +
            "</s:Body></s:Envelope>");
        context.Response.ContentType = "application/soap+xml; charset=utf-8";
        context.Response.ContentLength64 = reply.Length;
        context.Response.OutputStream.Write(reply, 0, reply.Length);
        context.Response.Close();
    }

    public void Dispose() => _listener.Close();
}
