// Stand-in for the FirebaseDatabase.net client, which the package registry does not serve.
// Only the members SomeoneLikeMe calls; they speak the Realtime Database REST protocol:
// METHOD base URL + path + ".json", JSON bodies written and read by Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Firebase.Database.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public class FirebaseClient
    {
        internal static readonly HttpClient Http = new HttpClient();

        internal readonly string BaseUrl;

        public FirebaseClient(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
        }

        public ChildQuery Child(string name) => new ChildQuery(this, name);
    }

    public class FirebaseObject<T>
    {
        public FirebaseObject(string key, T obj)
        {
            Key = key;
            Object = obj;
        }

        public string Key { get; }
        public T Object { get; }
    }

    /// <summary>
    /// A request the database answered with an error; ResponseData holds its answer.
    /// </summary>
    public class FirebaseException : Exception
    {
        public FirebaseException(string requestUrl, string responseData)
            : base($"Firebase request {requestUrl} failed: {responseData}")
        {
            ResponseData = responseData;
        }

        public string ResponseData { get; }
    }
}

namespace Firebase.Database.Query
{
    public class ChildQuery
    {
        readonly FirebaseClient client;
        readonly string path;

        internal ChildQuery(FirebaseClient client, string path)
        {
            this.client = client;
            this.path = path;
        }

        public ChildQuery Child(string name) => new ChildQuery(client, path + "/" + name);

        public async Task<T> OnceSingleAsync<T>()
        {
            return JsonConvert.DeserializeObject<T>(await SendAsync(HttpMethod.Get, null));
        }

        /// <summary>
        /// The children of this path, each with its key; nothing there gives none.
        /// </summary>
        public async Task<IReadOnlyCollection<FirebaseObject<T>>> OnceAsync<T>()
        {
            var children = JsonConvert.DeserializeObject<JObject>(await SendAsync(HttpMethod.Get, null));
            return children?.Properties().Select(p => new FirebaseObject<T>(p.Name, p.Value.ToObject<T>())).ToList()
                ?? new List<FirebaseObject<T>>();
        }

        /// <summary>
        /// Adds obj under a new key that the database makes.
        /// </summary>
        public async Task<FirebaseObject<T>> PostAsync<T>(T obj)
        {
            var answer = JObject.Parse(await SendAsync(HttpMethod.Post, obj));
            return new FirebaseObject<T>((string)answer["name"], obj);
        }

        public Task PutAsync<T>(T obj) => SendAsync(HttpMethod.Put, obj);

        public Task DeleteAsync() => SendAsync(HttpMethod.Delete, null);

        async Task<string> SendAsync(HttpMethod method, object body)
        {
            string url = client.BaseUrl + "/" + path + ".json";
            var request = new HttpRequestMessage(method, url);
            if (method == HttpMethod.Post || method == HttpMethod.Put)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            using (var response = await FirebaseClient.Http.SendAsync(request))
            {
                string answer = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new FirebaseException(url, answer);
                return answer;
            }
        }
    }
}
