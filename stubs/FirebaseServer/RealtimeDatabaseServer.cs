// Stand-in for the Firebase Realtime Database, which can't be had on this machine: a small HTTP
// server on 127.0.0.1 that holds the JSON tree in memory and answers its REST protocol
// (GET, PUT, POST with a new time-ordered key, DELETE on any path + ".json"). It starts empty.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FirebaseServer
{
    public sealed class RealtimeDatabaseServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly JObject tree = new JObject();
        long lastKeyTicks;

        public RealtimeDatabaseServer(int port)
        {
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(ServeAsync);
        }

        public string Url { get; }

        public static void Main(string[] args)
        {
            using var server = new RealtimeDatabaseServer(int.Parse(args[0]));
            Console.WriteLine($"Realtime Database stand-in listening on {server.Url}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose() => listener.Close();

        async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath;
            string[] keys = path.Substring(0, path.Length - ".json".Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
            JToken answer;
            try
            {
                JToken body = null;
                if (request.HasEntityBody)
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        body = JToken.Parse(reader.ReadToEnd());

                lock (tree)
                {
                    switch (request.HttpMethod)
                    {
                        case "GET":
                            answer = Find(keys);
                            break;
                        case "PUT":
                            Write(keys, body);
                            answer = body;
                            break;
                        case "POST":
                            string key = NewKey();
                            Write(keys.Append(key).ToArray(), body);
                            answer = new JObject { ["name"] = key };
                            break;
                        case "DELETE":
                            Write(keys, null);
                            answer = null;
                            break;
                        default:
                            throw new InvalidOperationException("method not allowed: " + request.HttpMethod);
                    }
                    answer = answer?.DeepClone();
                }
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 400;
                answer = new JObject { ["error"] = e.Message };
            }

            byte[] bytes = Encoding.UTF8.GetBytes(answer?.ToString(Formatting.None) ?? "null");
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        JToken Find(string[] keys)
        {
            JToken node = tree;
            // A key under an array finds null in this stub. The Realtime Database stores arrays as
            // objects keyed by index, so a path such as a/0 reads the item there.
            foreach (string key in keys)
                node = (node as JObject)?[key];
            return node;
        }

        /// <summary>
        /// Puts value at the path, making the objects on the way; a null value removes the path.
        /// </summary>
        void Write(string[] keys, JToken value)
        {
            // Writing the root answers 400 in this stub. The Realtime Database accepts a PUT or
            // DELETE of the whole tree.
            if (keys.Length == 0)
                throw new InvalidOperationException("the root is not written");
            bool remove = value == null || value.Type == JTokenType.Null;
            JObject parent = tree;
            foreach (string key in keys.Take(keys.Length - 1))
            {
                if (!(parent[key] is JObject child))
                {
                    if (remove)
                        return;
                    parent[key] = child = new JObject();
                }
                parent = child;
            }

            // Here, removing a path leaves its emptied parents in place, and a PUT of {} stores an
            // empty object. The Realtime Database keeps no empty nodes, so these would read as
            // null there.
            if (remove)
                parent.Remove(keys[^1]);
            else
                parent[keys[^1]] = value;
        }

        /// <summary>
        /// A key unique to this server whose text order is the order the keys were made in.
        /// </summary>
        string NewKey()
        {
            lastKeyTicks = Math.Max(DateTime.UtcNow.Ticks, lastKeyTicks + 1);
            return "-" + lastKeyTicks.ToString("x16");
        }
    }
}
