// Stand-in for the activation server, which cannot be reached here. It listens on 127.0.0.1 (port from the first
// argument, 5080 by default) for POST /Activate and /VerifyActivation, checks the form's signature as the client
// signs it (HTTP 400 where it does not match) and always refuses: Error true, Activated false, Metadata UNKNOWN,
// signed as ActivationResult signs. It never answers activated.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;
using SelbeRio;
using SelbeRio.Data;

public static class StandInActivationServer
{
    public static void Main(string[] args)
    {
        var listener = Start(args.Length > 0 ? int.Parse(args[0]) : 5080);
        Console.WriteLine("Stand-in activation server on " + string.Join(", ", listener.Prefixes));
        Task.Delay(-1).Wait();
    }

    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
                Answer(await listener.GetContextAsync());
        });
        return listener;
    }

    private static void Answer(HttpListenerContext context)
    {
        string reply;
        using (var reader = new StreamReader(context.Request.InputStream))
            reply = Refuse(context.Request.HttpMethod, context.Request.Url.AbsolutePath, HttpUtility.ParseQueryString(reader.ReadToEnd()));
        context.Response.StatusCode = reply == null ? 400 : 200;
        var body = Encoding.UTF8.GetBytes(reply ?? "Bad request");
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    // The signed fields in the order ActivatorRequestData joins them; null for an unknown request.
    private static string[] SignedFields(string method, string path, NameValueCollection form)
    {
        if (method != "POST")
            return null;
        if (path == "/Activate")
            return new[] { form["key"], form["auth"], form["package"], form["authType"], form["nonce"] };
        if (path == "/VerifyActivation")
            return new[] { form["package"], form["authType"], form["auth"], form["nonce"], form["activationID"] };
        return null;
    }

    private static string Refuse(string method, string path, NameValueCollection form)
    {
        var fields = SignedFields(method, path, form);
        if (fields == null || Sign(string.Join("", fields)) != form["signature"] || !long.TryParse(form["nonce"], out var nonce))
            return null;
        var key = form["key"] ?? "";
        var auth = form["auth"] ?? "";
        var timestamp = DateTimeOffset.Now.ToUnixTimeSeconds();
        return new JObject
        {
            ["Error"] = true,
            ["Activated"] = false,
            ["Metadata"] = "UNKNOWN",
            ["NONCE"] = nonce,
            ["Timestamp"] = timestamp,
            ["ActivationID"] = -1,
            ["Key"] = key,
            ["AuthString"] = auth,
            ["Signature"] = Sign("false" + "true" + auth + key + "UNKNOWN" + "-1" + timestamp + nonce)
        }.ToString();
    }

    private static string Sign(string data)
    {
        return new Crypto().SignActivation(data, ProductConfig.getInstance().ACTIVATION_SECRET);
    }
}
