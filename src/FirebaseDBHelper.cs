/*
 * Connects to a Firebase Realtime Database "Users" node and keeps a static, in-memory picture of
 * the user base alongside a place list read from an embedded AllCities resource. The static
 * constructor creates the client, parses the resource into city lines and sorted country names,
 * then starts CreateStaticUsefulLists, which caches all users and tallies them by gender per
 * country and per city. GetLastSavedMe must run before the write methods, because it sets
 * MyFirebaseDBUid, the user node they all address. Matching comes in two forms: GetPersonsLikeMe
 * queries the database live, while GetPersonsLikeMe2 filters the cache after awaiting the startup
 * task. Most failures are swallowed and come back as null, an empty list or fields left unset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Database;
using Firebase.Database.Query;
using System.Reflection;
using Xamarin.Essentials;
using System.Collections;

namespace SomeoneLikeMe
{
    /// <summary>
    /// Lazily created singleton; most state is static and shared, so the instance mainly gives
    /// callers access to the instance methods.
    /// </summary>
    public sealed class FirebaseDBHelper : INotifyPropertyChanged
    {
        #region Singleton

        /// <summary>
        /// Snapshot of every user, filled by CreateStaticUsefulLists with PersonFromDB objects
        /// whose FirebaseDbKey holds the database key; null until that task finishes, or if the
        /// fetch fails.
        /// </summary>
        public static List<Person> AllPersons;

        /// <summary>
        /// Distinct, non-null country values taken from users who selected at least one country,
        /// compared with the objects' default equality.
        /// </summary>
        public static List<object> AllSelCountriesNamesDistinct;
        public static List<object> AllSelCitiesNamesDistinct;

        /// <summary>
        /// Gender tallies per country, keyed by the country value's ToString().
        /// </summary>
        public static Dictionary<string, PlaceWithNumOfPersonsByGender> dictNumOfEachGenderInCountry;
        public static Dictionary<string, PlaceWithNumOfPersonsByGender> NumOfEachGenderInCity;

        /// <summary>
        /// Distinct country column of AllCitiesLines, sorted; CreateStaticUsefulLists walks it, so
        /// it must be set before that task starts.
        /// </summary>
        private static List<string> _AllCountries;
        public static List<string> AllCountriesNames
        {
            set
            {
                _AllCountries = value;
            }
            get
            {
                return _AllCountries;
            }
        }

        /// <summary>
        /// One entry per name in AllCountriesNames, in the same order; countries no user selected
        /// get an entry with zero counts.
        /// </summary>
        private static List<PlaceWithNumOfPersonsByGender> _AllCountiesWithGenders;
        public static List<PlaceWithNumOfPersonsByGender> AllCountiesWithGenders
        {
            set
            {
                _AllCountiesWithGenders = value;
            }
            get
            {
                return _AllCountiesWithGenders;
            }
        }


        private static FirebaseDBHelper _Instance = null;
        /// <summary>
        /// The lock ensures that threads reaching Instance at the same moment cannot each create
        /// their own object.
        /// </summary>
        private static readonly object padlock = new object();

        public static FirebaseDBHelper Instance
        {
            get
            {
                lock (padlock)
                {
                    if (_Instance == null)
                    {
                        _Instance = new FirebaseDBHelper();
                    }
                    return _Instance;
                }
            }
        }

        #endregion

        static FirebaseClient firebase;
        /// <summary>
        /// Push key of the current user's node, read from Preferences or created on first run;
        /// every write path is built from it, so it must be set first.
        /// </summary>
        static string MyFirebaseDBUid;

        public int npPersons;
        public int? npgsRefHold = 0;

        /// <summary>
        /// Runs once before the type is first used. The client is created before
        /// CreateStaticUsefulLists starts, since that task reads through it; if creation throws,
        /// firebase stays null and the later fetch fails inside its own try.
        /// </summary>
        static FirebaseDBHelper()
        {
            # region firebase connection initializing
            try
            {
                // The database URL comes from an environment variable, with a fixed fallback when
                // it is unset.
                firebase = new FirebaseClient(Environment.GetEnvironmentVariable("SOMEONELIKEME_DB_URL") ?? "https://app-database.example/");
            }
            catch (Exception e)
            {
            }
            #endregion

            #region read the AllCities text file and initialize static AllCountriesNames
            try
            {
                // If the resource is missing, the stream is null, StreamReader throws, and the
                // catch leaves AllCitiesLines, AllCountriesNames and the startup task all null.
                Stream txtFileStream = typeof(Person).GetTypeInfo().Assembly.GetManifestResourceStream("SomeoneLikeMe.AllCities.txt");
                string content = "";
                using (var reader = new StreamReader(txtFileStream))
                {
                    content = reader.ReadToEnd();
                }

                // Splitting on both '\r' and '\n' with RemoveEmptyEntries handles either line
                // ending without leaving blank entries. Each line is read as "city,country":
                // "Lyon,France" yields city "Lyon" and country "France"; a line without a comma
                // throws and aborts this whole block.
                AllCitiesLines = content.Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                AllCountriesNames = new List<string>(AllCitiesLines.Select(cl => cl.Split(',')[1]).Distinct().OrderBy(co => co).ToList());

                // The task is stored, not awaited, so the constructor returns while users are
                // still loading; GetPersonsLikeMe2 awaits it later.
                StaticUsefulListsCreated = CreateStaticUsefulLists();
            }
            catch (Exception e)
            {

            }
            #endregion
        }

        /// <summary>
        /// With no saved key, or no record under the saved key, a fresh user is created. Otherwise
        /// the stored Person is copied into a new Me. On a FirebaseException or AggregateException
        /// dbp stays null, dbp.GetType() then throws, and the outer catch returns null. Any other
        /// read error falls back to creating a new user.
        /// </summary>
        public async Task<Me> GetLastSavedMe()
        {
            try
            {
                MyFirebaseDBUid = Preferences.Get("MyFirebaseDBUid", "");
                if (MyFirebaseDBUid == "")
                {
                    return await CreateMyFirebaseTagCloudUserKey();
                }
                else
                {
                    Person dbp = null;

                    try
                    {
                        dbp = await firebase
                          .Child("Users")
                          .Child(MyFirebaseDBUid)
                          .OnceSingleAsync<Person>();

                        if (dbp == null)
                        {
                            try
                            {
                                return await CreateMyFirebaseTagCloudUserKey();
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                    catch (FirebaseException e)
                    {
                        var ex = e.ResponseData;
                    }
                    catch (AggregateException _e)
                    {
                    }
                    catch (Exception thisException)
                    {
                        try
                        {
                            return await CreateMyFirebaseTagCloudUserKey();
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    Me c = new Me();
                    // Copies each public property of the loaded object onto c. Properties carrying
                    // any custom attribute keep Me's defaults, and a property that cannot be read
                    // or set is skipped by its own catch.
                    Type ThisType = dbp.GetType();
                    try
                    {
                        foreach (PropertyInfo pi in ThisType.GetProperties())
                        {
                            try
                            {
                                if (pi.GetCustomAttributes(false).Length == 0)
                                {
                                    try
                                    {
                                        pi.SetValue(c, pi.GetValue(dbp));
                                    }
                                    catch (Exception e)
                                    {
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    return c;
                }
            }
            catch (Exception e)
            {
            }
            return null;
        }

        /// <summary>
        /// Posts a new, default Me under Users; Firebase generates the push key, which becomes this
        /// device's user key. Returns null if the post fails.
        /// </summary>
        private async Task<Me> CreateMyFirebaseTagCloudUserKey()
        {
            try
            {
                Me NewTCU = new Me();
                try
                {
                    var postedObject = await firebase
                               .Child("Users")
                               .PostAsync<Person>(NewTCU);

                    // Saving the key to Preferences makes the next launch load this same record
                    // instead of creating another one.
                    Preferences.Set("MyFirebaseDBUid", postedObject.Key);
                    MyFirebaseDBUid = postedObject.Key;
                }
                catch (Exception OO)
                {
                    // not saved: no user to go on with
                    return null;
                }

                return NewTCU;
            }
            catch (FirebaseException ex)
            {
            }
            catch (Exception e)
            {
            }
            return null;
        }



        /// <summary>
        /// Cache-based matching. It filters out the current user, then keeps people sharing a
        /// country (case-insensitive on ToString), then a city, then a compatible gender, and
        /// finally applies the lifestyle test. Unlike GetPersonsLikeMe it does not check birth
        /// years, and when me has no selected cities nobody passes. If the startup task was never
        /// set, awaiting null throws and the method returns null.
        /// </summary>
        public async Task<List<Person>> GetPersonsLikeMe2(Person me)
        {
            try
            {
                // the persons are read at start; a search right after it waits for them
                await StaticUsefulListsCreated;
                // The cast to PersonFromDB exposes the key copied at load time. The gender pairing
                // is fixed: StraightF matches only StraightM, StraightM only StraightF, and GayF,
                // GayM and Trans each match only their own kind.
                var PersonsLikeMe = AllPersons.Where(person => (person as PersonFromDB)?.FirebaseDbKey != MyFirebaseDBUid).Where(person => person.SelectedCountries?.Any(sc => sc != null
                         && me.SelectedCountries.Any(MyCountry => MyCountry.ToString().ToLower() == sc.ToString().ToLower()
                         )) ?? false).ToList().Where(person => me.SelectedCities.Count > 0 &&
                              (person.SelectedCities.Any(sc => sc != null
                              && me.SelectedCities.Any(MyCity => MyCity.ToString().ToLower() == sc.ToString().ToLower()
                              )))).ToList().Where(
                                  person => (me.Gender == Genders.StraightF && person.Gender == Genders.StraightM) ||
                                  (me.Gender == Genders.StraightM && person.Gender == Genders.StraightF) ||
                                  (me.Gender == Genders.GayF && person.Gender == Genders.GayF) ||
                                  (me.Gender == Genders.GayM && person.Gender == Genders.GayM) ||
                                  (me.Gender == Genders.Trans && person.Gender == Genders.Trans)).ToList();


                // Height and BMI must be acceptable to both sides. With me 170 cm, tolerance 5,
                // and person 178 cm, tolerance 10: me is inside 168–188 but the person is outside
                // 165–175, so the person is dropped.
                var PersonsLikeMeWithLifeStyle = PersonsLikeMe.Where(
                    person => me.GeneralLook == person.GeneralLook && me.Religion == person.Religion &&
                    me.Height >= person.Height - person.HeightTolerance && me.Height <= person.Height + person.HeightTolerance &&
                    person.Height >= me.Height - me.HeightTolerance && person.Height <= me.Height + me.HeightTolerance &&
                    me.Bmi >= person.BmiMin && me.Bmi <= person.BmiMax &&
                    person.Bmi >= me.BmiMin && person.Bmi <= me.BmiMax &&
                    me.KidsOption == person.KidsOption &&
                    me.DecisionMakingTypecast == person.DecisionMakingTypecast &&
                    me.Diet == person.Diet).ToList();

                // When the strict lifestyle test leaves nobody, the looser country, city and
                // gender list is returned, so an empty result only means no base match.
                if (PersonsLikeMeWithLifeStyle.Count > 0)
                {
                    return PersonsLikeMeWithLifeStyle;
                }
                else
                {
                    return PersonsLikeMe;

                }
            }
            catch (Exception e)
            {
            }
            return null;
        }

        /// <summary>
        /// Live matching that downloads every user on each call and uses the database key to skip
        /// the current user. Birth years must fall inside both tolerances: me 1990 ±3 against
        /// someone born 1994 ±5 fails, because 1994 lies outside 1987–1993. Returns null on any
        /// exception.
        /// </summary>
        public async Task<List<Person>> GetPersonsLikeMe(Person me)
        {
            try
            {
                var ret = (await firebase.Child("Users").OnceAsync<Person>()).
                         Where(dbp =>
                         {
                             Person p = dbp.Object;

                             #region Filter personsLikeMe

                             #region Birth date
                             if (dbp.Key != MyFirebaseDBUid
                             && p.BirthYear >= me.BirthYear - me.BirthYearTolerance && p.BirthYear <= me.BirthYear + me.BirthYearTolerance
                             && me.BirthYear >= p.BirthYear - p.BirthYearTolerance && me.BirthYear <= p.BirthYear + p.BirthYearTolerance)
                             {
                                 #endregion
                                 #region Gender, Country,City, General look

                                 if (p.SelectedCountries != null)
                                 {
                                     // Countries are compared with object.Equals, so unlike the
                                     // cached search the values must match exactly, case included.
                                     if (p.SelectedCountries.Any(sc => sc != null && me.SelectedCountries.Any(MyCountry => Equals(MyCountry, sc)))
                                     ) // if the person has the same country
                                     {
                                         // A person passes the city test by sharing at least one
                                         // city with me, or when neither side has selected any
                                         // city.
                                         if ((me.SelectedCities.Count > 0 && p.SelectedCities.Any(sc => sc != null && me.SelectedCities.Any(MyCity => Equals(MyCity, sc)))) ||
                                               me.SelectedCities.Count == 0 && p.SelectedCities.Count == 0) // if the person has the same city
                                         {
                                             if ((me.Gender == Genders.StraightF && p.Gender == Genders.StraightM) ||
                                             (me.Gender == Genders.StraightM && p.Gender == Genders.StraightF) ||
                                             (me.Gender == Genders.GayF && p.Gender == Genders.GayF) ||
                                             (me.Gender == Genders.GayM && p.Gender == Genders.GayM) ||
                                             (me.Gender == Genders.Trans && p.Gender == Genders.Trans)) // if the person has a matching gender
                                             {
                                                 #region General look, Religion, Height, BMI + tolerance, Kids WANTED?, cast , diet

                                                 // Applies the same two-sided height and BMI
                                                 // tolerance rule and exact equality on the other
                                                 // traits as GetPersonsLikeMe2.
                                                 if (me.GeneralLook == p.GeneralLook
                                                       && me.Religion == p.Religion
                                                       && me.Height >= p.Height - p.HeightTolerance && me.Height <= p.Height + p.HeightTolerance
                                                       && p.Height >= me.Height - me.HeightTolerance && p.Height <= me.Height + me.HeightTolerance
                                                       && me.Bmi >= p.BmiMin && me.Bmi <= p.BmiMax
                                                       && p.Bmi >= me.BmiMin && p.Bmi <= me.BmiMax
                                                     && me.KidsOption == p.KidsOption
                                                     && me.DecisionMakingTypecast == p.DecisionMakingTypecast
                                                     && me.Diet == p.Diet
                                                   )
                                                 {
                                                     return true;
                                                 }

                                                 #endregion
                                             }
                                         }
                                     }
                                 }
                                 #endregion
                             }
                             #endregion
                             return false;
                         })
                         .Select(dbp => dbp.Object).ToList(); // LINQ: return TCUs that under the where condition

                return ret;
            }
            catch (Exception e)
            {
            }
            return null;
        }

        #region INotifyPropertyChanged events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public static string[] AllCitiesLines; // set in the static constructor
        static Task StaticUsefulListsCreated; // set in the static constructor



        /// <summary>
        /// Returns the cities whose country column is one of the selected values, sorted by name
        /// with duplicates kept; "Paris,France" with ["France"] yields "Paris". List.Contains uses
        /// Equals, so only string values can match the string column. Null, empty input or any
        /// exception, such as AllCitiesLines being null, gives an empty list.
        /// </summary>
        public static List<string> GetAllCitiesInSelectedCountries(List<object> SelCountriesNames)
        {
            try
            {
                if (SelCountriesNames == null || SelCountriesNames.Count == 0)
                    return new List<string>();

                // create new instance of the list
                SelCountriesNames = SelCountriesNames.Select(sc => sc).ToList();

                // find matched cities
                var rels = AllCitiesLines.Where(cl => SelCountriesNames.Contains(cl.Split(',')[1])).ToList().Select(
                        cl => cl.Split(',')[0]);

                // return LIST of city names sorted by name
                return new List<string>(rels.OrderBy(c => c.ToString()).ToList());
                        
            }
            catch (Exception e)
            {

            }

            return new List<string>();
        }

        /// <summary>
        /// Loads every user once and builds the country, then the city, aggregates. The two blocks
        /// have separate try blocks, so a failure in the country block still lets the city block
        /// run.
        /// </summary>
        public static async Task CreateStaticUsefulLists()
        {
            try
            {
                try
                {
                    var ret = await firebase.Child("Users").OnceAsync<PersonFromDB>();

                    // Copying each record's key into FirebaseDbKey lets the cached search
                    // recognise and skip the current user.
                    AllPersons = ret.Select(u => { u.Object.FirebaseDbKey = u.Key; return u.Object; }).ToList<Person>(); // get All persons from DB

                    var maxSelPers = AllPersons.OrderBy(p => p.SelectedCountries.Count).LastOrDefault();

                    var retAllUsersSelCountriesOver0 = AllPersons.Where(p => p.SelectedCountries.Count > 0).ToList(); // get all users that their countries selected count>0

                    AllSelCountriesNamesDistinct = retAllUsersSelCountriesOver0.SelectMany(p => p.SelectedCountries).Where(cn => cn != null).Distinct().ToList();

                    // Each distinct country scans the filtered users five times, once per gender.
                    // If a lambda falls into its catch, the default pair has a null key and
                    // ToDictionary throws, so the block ends at its catch. The same happens if two
                    // values share a ToString().
                    dictNumOfEachGenderInCountry = AllSelCountriesNamesDistinct.Select(cn =>
                    {
                        try
                        {
                            int NumOfStraightF = retAllUsersSelCountriesOver0.Where(p => p.SelectedCountries.Contains(cn) && p.Gender == Genders.StraightF).Count();
                            int NumOfStraightM = retAllUsersSelCountriesOver0.Where(p => p.SelectedCountries.Contains(cn) && p.Gender == Genders.StraightM).Count();
                            int NumOfGayF = retAllUsersSelCountriesOver0.Where(p => p.SelectedCountries.Contains(cn) && p.Gender == Genders.GayF).Count();
                            int NumOfGayM = retAllUsersSelCountriesOver0.Where(p => p.SelectedCountries.Contains(cn) && p.Gender == Genders.GayM).Count();
                            int NumOfTrance = retAllUsersSelCountriesOver0.Where(p => p.SelectedCountries.Contains(cn) && p.Gender == Genders.Trans).Count();

                            return new KeyValuePair<string, PlaceWithNumOfPersonsByGender>(cn.ToString(),
                                new PlaceWithNumOfPersonsByGender()
                                {
                                    PlaceName = cn.ToString(),
                                    NumOfStraightF = NumOfStraightF,
                                    NumOfStraightM = NumOfStraightM,
                                    NumOfGayF = NumOfGayF,
                                    NumOfGayM = NumOfGayM,
                                    NumOfTrance = NumOfTrance
                                });

                        }
                        catch (Exception ex)
                        {

                        }
                        return new KeyValuePair<string, PlaceWithNumOfPersonsByGender>();

                    }).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);


                    // Built in the file's sorted country order and looked up by name, so a tally
                    // attaches only when the stored value's ToString() equals the country text
                    // from the file.
                    AllCountiesWithGenders = new List<PlaceWithNumOfPersonsByGender>();
                    AllCountriesNames.ForEach(c =>
                    {
                        if (dictNumOfEachGenderInCountry.ContainsKey(c))
                        {
                            AllCountiesWithGenders.Add(dictNumOfEachGenderInCountry[c]);
                        }
                        else
                        {
                            AllCountiesWithGenders.Add(new PlaceWithNumOfPersonsByGender()
                            {
                                PlaceName = c,
                            });
                        }
                    });

                }
                catch (Exception ex)
                {

                }

                try
                {
                    // Same tallying as for countries, but over selected cities; no all-cities list
                    // is built.
                    var retAllUsersSelCitiesOver0 = AllPersons.Where(p => p.SelectedCities.Count > 0).ToList(); // get all users that their cities selected count>0

                    AllSelCitiesNamesDistinct = retAllUsersSelCitiesOver0.SelectMany(p => p.SelectedCities).Where(cn => cn != null).Distinct().ToList();

                    NumOfEachGenderInCity = AllSelCitiesNamesDistinct.Select(cn =>
                    {
                        try
                        {
                            int NumOfStraightF = retAllUsersSelCitiesOver0.Where(p => p.SelectedCities.Contains(cn) && p.Gender == Genders.StraightF).Count();
                            int NumOfStraightM = retAllUsersSelCitiesOver0.Where(p => p.SelectedCities.Contains(cn) && p.Gender == Genders.StraightM).Count();
                            int NumOfGayF = retAllUsersSelCitiesOver0.Where(p => p.SelectedCities.Contains(cn) && p.Gender == Genders.GayF).Count();
                            int NumOfGayM = retAllUsersSelCitiesOver0.Where(p => p.SelectedCities.Contains(cn) && p.Gender == Genders.GayM).Count();
                            int NumOfTrance = retAllUsersSelCitiesOver0.Where(p => p.SelectedCities.Contains(cn) && p.Gender == Genders.Trans).Count();

                            return new KeyValuePair<string, PlaceWithNumOfPersonsByGender>(cn.ToString(),
                                new PlaceWithNumOfPersonsByGender()
                                {
                                    PlaceName = cn.ToString(),
                                    NumOfStraightF = NumOfStraightF,
                                    NumOfStraightM = NumOfStraightM,
                                    NumOfGayF = NumOfGayF,
                                    NumOfGayM = NumOfGayM,
                                    NumOfTrance = NumOfTrance
                                });

                        }
                        catch (Exception ex)
                        {

                        }
                        return new KeyValuePair<string, PlaceWithNumOfPersonsByGender>();

                    }).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                }
                catch (Exception ex)
                {

                }
            }
            catch (Exception e)
            {
            }
        }


        /// <summary>
        /// Posts the like under the current user's Likes node and returns Firebase's generated key,
        /// which UpdateLike and DeleteLike need; returns null on failure.
        /// </summary>
        public async Task<string> AddNewLike(Like like)
        {
            try
            {
                // push new like to Firebase
                var postedLike = await firebase.Child("Users").Child(MyFirebaseDBUid).Child("Likes").
                              PostAsync(like);

                return postedLike.Key;
            }
            catch (Exception e)
            {
            }
            return null;
        }

        /// <summary>
        /// PutAsync replaces the whole like at that key. With no try here, errors reach the caller.
        /// </summary>
        public async Task UpdateLike(string LikeFirebaseDbKey, Like LikeInstance)
        {
            // overwrite the existing like in Firebase
            await firebase.Child("Users").Child(MyFirebaseDBUid).Child("Likes").Child(LikeFirebaseDbKey).PutAsync(LikeInstance);
        }

        /// <summary>
        /// Replaces the entire stored country list with the given one; errors are swallowed.
        /// </summary>
        public async Task UpdateSelectedCountries(IList<object> SelectedCountries)
        {
            try
            {
                await firebase.Child("Users").Child(MyFirebaseDBUid).Child("SelectedCountries").PutAsync(SelectedCountries);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Replaces the entire stored city list; errors are swallowed like those of
        /// UpdateSelectedCountries.
        /// </summary>
        public async Task UpdateSelectedCities(IList<object> SelectedCities)
        {
            try
            {
                await firebase.Child("Users").Child(MyFirebaseDBUid).Child("SelectedCities").PutAsync(SelectedCities);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Removes the like node stored under that key; errors reach the caller.
        /// </summary>
        public async Task DeleteLike(string LikeFirebaseDbKey)
        {
            // remove the like from Firebase
            await firebase.Child("Users").Child(MyFirebaseDBUid).Child("Likes").Child(LikeFirebaseDbKey).DeleteAsync();
        }

        /// <summary>
        /// AttributeName becomes the child key under the user node, so it must match the stored
        /// property name; the serialized value replaces that child, and errors reach the caller.
        /// </summary>
        public async Task UpdateAttribute<T>(string AttributeName, T AttributeValue)
        {
            // overwrite a single attribute of the user in Firebase
            await firebase.Child("Users").Child(MyFirebaseDBUid).Child(AttributeName).PutAsync(AttributeValue);
        }
    }
}
