using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using FirebaseServer;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SomeoneLikeMe.Tests
{
    /// <summary>
    /// The database stand-in on a free port of 127.0.0.1 with the persons the matches are made
    /// of, and the app's settings pointed at it, all before the app first reads the database.
    /// </summary>
    public sealed class TestPhone : IDisposable
    {
        public static readonly HttpClient Http = new HttpClient();
        public static RealtimeDatabaseServer Server;

        public TestPhone()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new RealtimeDatabaseServer(port);
            Environment.SetEnvironmentVariable("SOMEONELIKEME_DB_URL", Server.Url);
            Environment.SetEnvironmentVariable("SOMEONELIKEME_LOCATION", null);

            foreach (string person in new[]
            {
                Person("p1@example.com", 1, "France", "Paris", ("JAZZ", 180), ("ROCK", 12), ("CHESS", 96)),
                Person("p2@example.com", 1, "France", "Paris", ("JAZZ", 12), ("ROCK", 180)),
                Person("p3@example.com", 1, "Germany", "Berlin", ("JAZZ", 180)),
                // two gay men, each of the other's gender: RuleTests starts a phone as the first
                Person("me@example.il", 3, "Israel", "Haifa", ("SALSA", 100)),
                Person("gm@example.il", 3, "Israel", "Haifa", ("SALSA", 100)),
                // a country and a city kept as null: the others are still counted
                "{\"Gender\":1,\"SelectedCountries\":[null,\"United States\"],\"SelectedCities\":[null,\"Boston\"]}",
            })
                Http.PostAsync(Server.Url + "Users.json", new StringContent(person, Encoding.UTF8)).Result.EnsureSuccessStatusCode();
            // what the app reads at its start, before any test adds a user
            FirebaseDBHelper.CreateStaticUsefulLists().Wait();
        }

        public void Dispose() => Server.Dispose();

        public static string Person(string email, int gender, string country, string city, params (string Name, int Power)[] likes)
        {
            return new JObject
            {
                ["Email"] = email,
                ["Gender"] = gender,
                ["SelectedCountries"] = new JArray(country),
                ["SelectedCities"] = new JArray(city),
                ["Likes"] = new JObject(likes.Select((l, i) => new JProperty("-like" + i, new JObject { ["Name"] = l.Name, ["Power"] = l.Power }))),
            }.ToString();
        }

        /// <summary>
        /// A phone with its own preferences. With a saved profile, the profile is put in the
        /// database under a new key that the preferences keep, so the app loads it; without one
        /// the app starts as on a new phone. Gives the key.
        /// </summary>
        public static async Task<string> NewPhone(string savedProfile = null)
        {
            string preferences = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("SOMEONELIKEME_PREFERENCES", preferences);
            if (savedProfile == null)
                return null;
            string key = "-test" + Guid.NewGuid().ToString("N");
            File.WriteAllText(preferences, "MyFirebaseDBUid=" + key);
            await Put("Users/" + key, savedProfile);
            return key;
        }

        /// <summary>
        /// Starts the app as the phone stand-in does and waits for its start to end.
        /// </summary>
        public static async Task<MainPage> StartAppAsync()
        {
            LastPage = (MainPage)Host.Phone.Start().MainPage;
            await Until(() => MainPage.IsPostUIBindingContextSet && LastPage.FindByName<Grid>("gridMain").IsEnabled);
            return LastPage;
        }

        public static MainPage LastPage;

        /// <summary>
        /// A started page, for what only needs one.
        /// </summary>
        public static async Task<MainPage> AnyPageAsync()
        {
            if (LastPage == null)
            {
                await NewPhone();
                await StartAppAsync();
            }
            return LastPage;
        }

        public static async Task<JToken> Get(string path)
        {
            return JToken.Parse(await Http.GetStringAsync(Server.Url + path + ".json"));
        }

        public static async Task Put(string path, string json)
        {
            (await Http.PutAsync(Server.Url + path + ".json", new StringContent(json, Encoding.UTF8))).EnsureSuccessStatusCode();
        }

        public static string MyKey() => File.ReadAllLines(Environment.GetEnvironmentVariable("SOMEONELIKEME_PREFERENCES")).Single().Split('=')[1];

        public static Task OnMain(Action action) => Device.InvokeOnMainThreadAsync(action);

        /// <summary>
        /// The properties the model notifies of off the main thread, where the views bound to them
        /// can't be changed.
        /// </summary>
        public static List<string> OffMainThread(INotifyPropertyChanged model)
        {
            var names = new List<string>();
            model.PropertyChanged += (s, e) => { if (Device.IsInvokeRequired) lock (names) names.Add(e.PropertyName); };
            return names;
        }

        /// <summary>
        /// Waits, on the main thread, until the condition holds; fails after the time limit.
        /// </summary>
        public static Task Until(Func<bool> condition, int seconds = 20, [CallerArgumentExpression("condition")] string what = null)
        {
            return Poll(() => Device.InvokeOnMainThreadAsync(condition), seconds, what);
        }

        /// <summary>
        /// Waits until the database holds what is expected at the path.
        /// </summary>
        public static Task UntilDb(string path, Func<JToken, bool> condition, int seconds = 20, [CallerArgumentExpression("condition")] string what = null)
        {
            return Poll(async () => condition(await Get(path)), seconds, "in the database at " + path + ": " + what);
        }

        static async Task Poll(Func<Task<bool>> condition, int seconds, string what)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!await condition())
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Not within " + seconds + " s: " + what);
                await Task.Delay(50);
            }
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<TestPhone>
    {
    }
}
