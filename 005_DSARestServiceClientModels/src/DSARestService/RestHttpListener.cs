namespace DSARestService
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.Json;
    using System.Threading.Tasks;
    using DSAServiceCore.Controllers.Session;
    using Intel.DSA.CommonCore;
    using Intel.DSA.CommonCore.Controllers.Computer;
    using Intel.DSA.CommonCore.Helpers;
    using Intel.DSA.CommonCore.Interfaces;
    using Intel.DSA.CommonCore.Models;

    /// <summary>
    /// The local REST service on 127.0.0.1, at the port that the appSettings key RestServicePort
    /// names. Every answer is JSON; a bad request answers 400, a failure 500.
    ///   GET  /scanresults[?refresh=true]      the scan results
    ///   GET  /islatest                        whether the assistant is the latest version
    ///   POST /download/start, /install/start  body: a JSON array of update ids
    ///   POST /download/cancel[?id=N], /install/cancel[?id=N]
    /// </summary>
    public class RestHttpListener
    {
        public const string PORT_SETTING_NAME = "RestServicePort";

        private HttpListener _listener;

        public bool StartListening()
        {
            try
            {
                int port = int.Parse(ConfigurationManager.AppSettings[PORT_SETTING_NAME]);
                _listener = new HttpListener();
                _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                _listener.Start();
                Task.Run(() => Listen(_listener));
                return true;
            }
            catch (Exception ex)
            {
                Common.SafeLogError("Starting the REST listener failed", ex, GetType());
                return false;
            }
        }

        public void StopListening()
        {
            HttpListener listener = _listener;
            _listener = null;
            listener?.Close();
            Common.SafeLogInfo("REST service stopped", GetType());
        }

        private async Task Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (_listener != listener)
                {
                    return;
                }
                catch (Exception ex)
                {
                    Common.SafeLogError("The REST listener failed", ex, GetType());
                    return;
                }
                _ = Task.Run(() => Respond(context));
            }
        }

        private async Task Respond(HttpListenerContext context)
        {
            int status = 200;
            string body;
            try
            {
                body = await Route(context.Request);
                if (body == null)
                {
                    status = 404;
                    body = JsonSerializer.Serialize(new { Error = "Not found" });
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is JsonException || ex is FormatException)
            {
                status = 400;
                body = JsonSerializer.Serialize(new { Error = ex.Message });
            }
            catch (Exception ex)
            {
                Common.SafeLogError($"REST {context.Request.Url.AbsolutePath} failed", ex, GetType());
                status = 500;
                body = JsonSerializer.Serialize(new { Error = ex.Message });
            }

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Common.SafeLogWarning("Answering a REST request failed", ex, GetType());
            }
        }

        /// <summary>
        /// The answer of a route; null when no route matches.
        /// </summary>
        private async Task<string> Route(HttpListenerRequest request)
        {
            string route = request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            switch (route)
            {
                case "GET /scanresults":
                    ISettingsRead settings = new SettingsReadController();
                    UserLanguage language = Global.Localization.GetUserLanguageFromLanguageSetting(settings.GetLanguageSetting(), settings.GetSystemDefaultLanguage());
                    bool refresh = string.Equals(request.QueryString["refresh"], "true", StringComparison.OrdinalIgnoreCase);
                    return new ResponseAdapter().GetResponse(await PersistentSession.GetInstance().GetResults(language, refresh)).ToString();
                case "GET /islatest":
                    return JsonSerializer.Serialize(await new SelfUpdate().IsLatest());
                case "POST /download/start":
                    await new Download().Start(ReadIds(request), false);
                    return "{}";
                case "POST /download/cancel":
                    await new Download().Cancel(ReadId(request));
                    return "{}";
                case "POST /install/start":
                    await new Install().Start(ReadIds(request), InstallMode.Default, false);
                    return "{}";
                case "POST /install/cancel":
                    await new Install().Cancel(ReadId(request));
                    return "{}";
                default:
                    return null;
            }
        }

        private static List<int> ReadIds(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return JsonSerializer.Deserialize<List<int>>(reader.ReadToEnd()) ?? throw new ArgumentException("No update ids", "recordIds");
            }
        }

        private static int? ReadId(HttpListenerRequest request)
        {
            string id = request.QueryString["id"];
            return id == null ? (int?)null : int.Parse(id);
        }
    }
}
