// Stand-in for the two Microsoft 365 web services that the code calls over HTTP with requests of its own:
// Graph REST (the root in Valuestore.AzureResourceUrl) and the Office 365 Management Activity API (the
// root in Valuestore.ManagementResourceUrl). A small HTTP server on this machine, its port on its command
// line, that answers from the tenant folder named by TENANT_STANDIN_DIR; stubs/README.md lists the
// addresses it serves. Any bearer token is taken, an empty one too: the sign-in service is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace WebEndpoints
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: WebEndpoints.exe <port>");
                return 2;
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("Listening on http://localhost:" + port + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        static void Serve(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                HttpListenerRequest request = context.Request;
                reply = request.Url.AbsolutePath.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) ? ActivityFeed.Answer(request) : Graph.Answer(request);
            }
            catch (ServiceError e)
            {
                reply = new Reply(new JObject { ["error"] = new JObject { ["code"] = e.Code, ["message"] = e.Message } }) { Status = e.Status };
            }
            catch (Exception e)
            {
                reply = new Reply(new JObject { ["error"] = new JObject { ["code"] = "InternalServerError", ["message"] = e.Message } }) { Status = 500 };
            }
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(reply.Body);
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.Type + "; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }
    }

    /// <summary>An answer: JSON unless another type is given.</summary>
    class Reply
    {
        public int Status = 200;
        public string Type = "application/json";
        public string Body;

        public Reply(JToken json) { Body = json.ToString(Newtonsoft.Json.Formatting.None); }
        public Reply(string type, string body) { Type = type; Body = body; }
    }

    /// <summary>An error as the services send one: {"error": {"code", "message"}} with its status.</summary>
    class ServiceError : Exception
    {
        public readonly int Status;
        public readonly string Code;

        public ServiceError(int status, string code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }

        public static ServiceError NotFound(string what)
        {
            return new ServiceError(404, "Request_ResourceNotFound", "Resource '" + what + "' does not exist or one of its queried reference-property objects are not present.");
        }

        public static ServiceError BadRequest(string message)
        {
            return new ServiceError(400, "BadRequest", message);
        }
    }

    /// <summary>The OData query options that the code sends: $filter (one lambda form), $select, $expand, and paging.</summary>
    static class OData
    {
        public const int PageSize = 100;

        /// <summary>One page of a collection, with @odata.nextLink (the same address with $skiptoken) when more follow.</summary>
        public static JObject Page(HttpListenerRequest request, IEnumerable<JObject> items)
        {
            List<JObject> all = Filter(request, items).ToList();
            int skip;
            int.TryParse(request.QueryString["$skiptoken"], out skip);
            var page = new JObject { ["value"] = new JArray(all.Skip(skip).Take(PageSize).Select(i => Select(request, i))) };
            if (skip + PageSize < all.Count)
            {
                var query = HttpUtility.ParseQueryString(request.Url.Query);
                query["$skiptoken"] = (skip + PageSize).ToString();
                page["@odata.nextLink"] = request.Url.GetLeftPart(UriPartial.Path) + "?" + query;
            }
            return page;
        }

        /// <summary>$filter=prop/any(x:x eq 'value'): the items whose array prop holds the value.</summary>
        static IEnumerable<JObject> Filter(HttpListenerRequest request, IEnumerable<JObject> items)
        {
            string filter = request.QueryString["$filter"];
            if (filter == null) return items;
            Match m = Regex.Match(filter, @"^\s*(\w+)/any\((\w+):\s*\2\s+eq\s+'([^']*)'\)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success) throw ServiceError.BadRequest("Unsupported query: " + filter);
            return items.Where(i => ((i.GetValue(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase) as JArray) ?? new JArray())
                .Any(v => string.Equals((string)v, m.Groups[3].Value, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>$select=a,b: only those properties (and the @odata ones).</summary>
        public static JObject Select(HttpListenerRequest request, JObject item)
        {
            string select = request.QueryString["$select"];
            if (select == null) return item;
            string[] names = select.Split(',').Select(n => n.Trim()).ToArray();
            var result = new JObject();
            foreach (JProperty p in item.Properties())
                if (p.Name.StartsWith("@odata.") || names.Contains(p.Name, StringComparer.OrdinalIgnoreCase))
                    result.Add(p.Name, p.Value);
            return result;
        }

        public static bool Expands(HttpListenerRequest request, string navigation)
        {
            return (request.QueryString["$expand"] ?? "").Split(',').Any(n => string.Equals(n.Trim(), navigation, StringComparison.OrdinalIgnoreCase));
        }
    }
}
