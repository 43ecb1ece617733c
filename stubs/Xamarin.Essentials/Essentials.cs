// Stand-in for Xamarin.Essentials 1.8.1, whose netstandard build throws
// NotImplementedInReferenceAssemblyException off a phone. Only the types and members SomeoneLikeMe
// calls, each doing on this machine what the phone's service does:
// Preferences in a file, the GPS fix from a setting, a geocoder over a small table of places
// (Places.txt), and a mail app that prints the composed message to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Kept as "key=value" lines in the file SOMEONELIKEME_PREFERENCES names, else in the user's
    /// data folder, so a restart finds what the last run set.
    /// </summary>
    public static class Preferences
    {
        static readonly object padlock = new object();

        static string FilePath =>
            Environment.GetEnvironmentVariable("SOMEONELIKEME_PREFERENCES")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SomeoneLikeMe", "preferences.txt");

        public static string Get(string key, string defaultValue)
        {
            lock (padlock)
                return Read().TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (padlock)
            {
                var all = Read();
                all[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                File.WriteAllLines(FilePath, all.Select(kv => kv.Key + "=" + kv.Value));
            }
        }

        static Dictionary<string, string> Read()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();
            return File.ReadAllLines(FilePath).Where(l => l.Contains("="))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
        }
    }

    /// <summary>
    /// The device's GPS: the fix is the setting SOMEONELIKEME_LOCATION, "latitude,longitude";
    /// with none set there is no fix.
    /// </summary>
    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            string fix = Environment.GetEnvironmentVariable("SOMEONELIKEME_LOCATION");
            if (string.IsNullOrWhiteSpace(fix))
                return Task.FromResult<Location>(null);
            double[] latLon = fix.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            return Task.FromResult(new Location(latLon[0], latLon[1]));
        }
    }

    public enum GeolocationAccuracy
    {
        Lowest
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public double? Altitude { get; }
    }

    /// <summary>
    /// The platform's geocoder: the nearest place of Places.txt
    /// ("latitude;longitude;country;locality;admin area" a line).
    /// </summary>
    public static class Geocoding
    {
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location)
        {
            string[] places;
            using (var reader = new StreamReader(typeof(Geocoding).Assembly.GetManifestResourceStream("Xamarin.Essentials.Places.txt")))
                places = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(l => !l.StartsWith("#")).ToArray();

            double cosLat = Math.Cos(location.Latitude * Math.PI / 180);
            var nearest = places.Select(p => p.Split(';')).OrderBy(p =>
            {
                double dLat = double.Parse(p[0], CultureInfo.InvariantCulture) - location.Latitude;
                double dLon = (double.Parse(p[1], CultureInfo.InvariantCulture) - location.Longitude) * cosLat;
                return dLat * dLat + dLon * dLon;
            }).First();

            IEnumerable<Placemark> placemarks = new[] { new Placemark { CountryName = nearest[2], Locality = nearest[3], AdminArea = nearest[4] } };
            return Task.FromResult(placemarks);
        }
    }

    public class Placemark
    {
        public string CountryName { get; set; }
        public string Locality { get; set; }
        public string AdminArea { get; set; }
    }

    /// <summary>
    /// The mail app: the composed message is written to standard output.
    /// </summary>
    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine("To: " + string.Join(", ", message.To ?? new List<string>()));
            Console.WriteLine("Bcc: " + string.Join(", ", message.Bcc ?? new List<string>()));
            Console.WriteLine("Subject: " + message.Subject);
            Console.WriteLine();
            Console.WriteLine(message.Body);
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
        public List<string> Bcc { get; set; }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }
}
