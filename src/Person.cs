/*
 * Models a person's attributes, selections and likes as bindable properties that report changes
 * through SetProperty. When the instance is a Me and MainPage.IsPostUIBindingContextSet is true,
 * each attribute setter queues its latest value in a static dictionary and restarts a shared
 * five-second one-shot timer. When the timer fires, each queued value is sent through
 * FirebaseDBHelper.Instance.UpdateAttribute. Unless Email is the only queued entry, Me's
 * FetchAndOrgenizePersonsLikeMe is then called on the main thread. Country and city selections and
 * Email are saved straight away instead of being queued. Height, weight and tolerance derive a BMI
 * range, and like powers are normalized into fractions that add up to a match rating against a
 * searcher's likes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Windows.Input;
using Xamarin.Essentials;
using static Xamarin.Forms.ImageSource;
using System.Collections;

using System.Threading;
using Newtonsoft.Json;


namespace SomeoneLikeMe
{
    public class Person : PropChangedNotifiableBase
    {
        /// <summary>
        /// Static, like ChangedProperties, so one idle countdown covers every queued edit from any
        /// instance. InitTmrUserIdle must run before the first edit is queued, because the queue
        /// method calls Change on this field.
        /// </summary>
        static System.Threading.Timer tmrUserIdle;
        /// <summary>
        /// With this delay, each queued edit pushes the single flush to 5 seconds after the most
        /// recent edit.
        /// </summary>
        readonly int UserIdleMilSec = 5000;

        /// <summary>
        /// Maps an attribute name to the latest value waiting for the flush. A repeated name
        /// overwrites the earlier value, so only the last value per attribute is sent.
        /// </summary>
        static Dictionary<string, object> ChangedProperties = new Dictionary<string, object>();

        public static double MyTabTitleHeight = 50;

        List<string> _CurrentErrorTexts = new();
        [JsonIgnore]
        public List<string> CurrentErrorTexts { get => _CurrentErrorTexts; set => SetProperty(ref _CurrentErrorTexts, value); }
        /// <summary>
        /// Keeps each message in the list exactly while its cause holds: added once when it arises,
        /// removed when it is fixed. A null country or city list is no cause, since null?.Count == 0
        /// is false.
        /// </summary>
        public void ReEvaluateCurrentErrorTexts()
        {
            try
            {
                if (string.IsNullOrEmpty(_Email) == true && _CurrentErrorTexts.Contains("Invalid Email") == false)
                {
                    // Add keeps the same list instance, so SetProperty would not notify. The
                    // change is raised by hand so bindings refresh.
                    CurrentErrorTexts.Add("Invalid Email");
                    RaisePropChanged("CurrentErrorTexts");
                }
                else if (string.IsNullOrEmpty(_Email) == false && CurrentErrorTexts.Remove("Invalid Email") == true)
                {
                    RaisePropChanged("CurrentErrorTexts");
                }

                if (SelectedCountries?.Count == 0 && _CurrentErrorTexts.Contains("No Selected Countries") == false)
                {
                    CurrentErrorTexts.Add("No Selected Countries");
                    RaisePropChanged("CurrentErrorTexts");
                }
                else if (SelectedCountries?.Count != 0 && CurrentErrorTexts.Remove("No Selected Countries") == true)
                {
                    RaisePropChanged("CurrentErrorTexts");
                }

                if (SelectedCities?.Count == 0 && _CurrentErrorTexts.Contains("No Selected Cities") == false)
                {
                    CurrentErrorTexts.Add("No Selected Cities");
                    RaisePropChanged("CurrentErrorTexts");
                }
                else if (SelectedCities?.Count != 0 && CurrentErrorTexts.Remove("No Selected Cities") == true)
                {
                    RaisePropChanged("CurrentErrorTexts");
                }
            }
            catch (Exception )
            {
            }
        }

        int _BirthYear = 1990;
        int  _BirthYearTolerance = 10;
        /// <summary>
        /// Religion starts at Any, while the other enum fields start at their enum's first member.
        /// </summary>
        Religions _Religion = Religions.Any;
        Genders _Gender;
        GeneralLooks _GeneralLook;
        int _Height = 160;
        int _HeightTolerance = 10;
        int _Weight = 80;
        int _Bmi;
        /// <summary>
        /// These bounds hold only until the first set of Height, HeightTolerance or Weight
        /// recomputes them from the body values.
        /// </summary>
        int _BmiMin = 19;
        int _BmiMax = 40;
        KidsOptions _KidsOption;
        Diets _Diet;
        DecisionMakingTypecasts _DecisionMakingTypecast;
        string _Email = "";

        [JsonIgnore]
        public List<string> AllCountiesNames { get; private set; } = FirebaseDBHelper.AllCountriesNames;
        List<object> _SelectedCountries = new();
        List<object> _SelectedCities = new();
        List<string> _AllCitiesInSelectedCountries = new();

        Dictionary<string, Like> _Likes = new();

        public Person()
        {
            // The command ignores its parameter and flips IsSearchMatchSelected, whose setter
            // raises the change.
            IsSearcherMatchSelectedCommand = new Command((param) => { IsSearchMatchSelected = !IsSearchMatchSelected;});
        }

        /// <summary>
        /// Creates the timer stopped, with both due time and period Infinite, so it runs only once
        /// an edit is queued. Calling this again assigns a new timer to the static field that every
        /// instance shares.
        /// </summary>
        protected void InitTmrUserIdle()
        {
            tmrUserIdle = new System.Threading.Timer(s =>
                {
                    
                    try
                    {
                        // Read before the Clear below, which empties the dictionary. Only a lone
                        // Email entry skips the fetch.
                        var IsEmailChangedOnly = (ChangedProperties.Count == 1 && ChangedProperties.ContainsKey("Email"));
                        
                        // Stops the one-shot countdown; the next queued edit starts it again.
                        tmrUserIdle.Change(Timeout.Infinite, Timeout.Infinite);

                        // Locked, as the edits on the main thread add to it, so none is lost.
                        lock (ChangedProperties)
                        {
                            foreach (var Property in ChangedProperties)
                            {
                                // Each Property is a KeyValuePair copied per iteration, so the
                                // Clear that follows does not change what the tasks send. The
                                // tasks are not awaited, so the writes may complete in any order.
                                Task.Factory.StartNew(async () => await FirebaseDBHelper.Instance.UpdateAttribute(Property.Key, Property.Value));
                            }
                            ChangedProperties.Clear();
                        }


                        if (IsEmailChangedOnly == false)
                        {
                            // The fetch sets what the page shows, so it runs on the main thread.
                            Device.BeginInvokeOnMainThread(() => (this as Me)?.FetchAndOrgenizePersonsLikeMe());
                        }
                    }
                    catch (Exception )
                    {
                    }
                }, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Queues one edit and restarts the countdown, so a burst of edits produces a single flush.
        /// Setting Height at 0 s queues Height, BmiMin, BmiMax and Bmi. Setting Weight at 3 s adds
        /// Weight and overwrites the three BMI entries. All five are then sent together at about 8
        /// s.
        /// </summary>
        void UpdateMyAttributeInDbAndFetchNewPersonesLikeMe<T>(string AttributeName, T AttributeValue)
        {
            try
            {
                tmrUserIdle.Change(UserIdleMilSec, Timeout.Infinite);
                lock (ChangedProperties)
                {
                    if (ChangedProperties.ContainsKey(AttributeName) == true)
                    {
                        ChangedProperties[AttributeName] = AttributeValue;
                    }
                    else
                    {
                        ChangedProperties.Add(AttributeName, AttributeValue);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public int BirthYear { get => _BirthYear; 

            set
            {
                SetProperty(ref _BirthYear, value);

                // The edit is queued even when SetProperty found the value unchanged, because its
                // result is not checked. Values set before the binding flag is true, or on an
                // instance that is not a Me, stay local.
                if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                {
                    UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("BirthYear", _BirthYear);
                }
            }
        }


        public int  BirthYearTolerance  { get => _BirthYearTolerance;
            set
            {
                SetProperty(ref _BirthYearTolerance, value);

                if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                {
                    UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("BirthYearTolerance", _BirthYearTolerance);
                }
            }
        }
        public Religions Religion { get => _Religion;
            set {
                SetProperty(ref _Religion, value);

                if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                {
                    UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("Religion", _Religion);
                }
            }
        }
        public Genders Gender { get => _Gender; 
            set
            {
                SetProperty(ref _Gender, value);

                if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                {
                    UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("Gender", _Gender);
                }
            }
        }
        public GeneralLooks GeneralLook { get => _GeneralLook; set
            {
                SetProperty(ref _GeneralLook, value); 

                if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                {
                    UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("GeneralLook", _GeneralLook);
                }
            }
        }
        public int Height { get => _Height;
            set
            {
                SetProperty(ref _Height, value);

                if (MainPage.IsPostUIBindingContextSet && (this is Me) == true)
                {
                    UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("Height", _Height);
                }

                // Runs for every instance, not only a Me. When this is a Me, the three BMI setters
                // then queue their own values.
                UpdateBmiMinMax();
            }
        }
        public int HeightTolerance { get => _HeightTolerance; set
            {
                SetProperty(ref _HeightTolerance, value);

                if (MainPage.IsPostUIBindingContextSet && (this is Me) == true)
                {
                    UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("HeightTolerance", _HeightTolerance);
                }

                UpdateBmiMinMax();
            }
        }
        public int Weight { get => _Weight; set
            {
                SetProperty(ref _Weight, value);

                if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                {
                    UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("Weight", _Weight);
                }

                UpdateBmiMinMax();
            }
        }
        /// <summary>
        /// BmiMin divides by the tallest height in the tolerance range and BmiMax by the shortest,
        /// and both are truncated, while Bmi is rounded. With weight 80, height 160 and tolerance
        /// 10: 80/1.7² = 27.68 gives 27, 80/1.5² = 35.56 gives 35, and 80/1.6² = 31.25 gives 31.
        /// </summary>
        void UpdateBmiMinMax()
        {
            BmiMin = (int)(_Weight / Math.Pow((_Height + _HeightTolerance) / 100d, 2));
            BmiMax = (int)(_Weight / Math.Pow((_Height - _HeightTolerance) / 100d, 2));
            Bmi = (int)(Math.Round(_Weight / Math.Pow(_Height / 100d, 2)));
        }
        public int  Bmi { get => _Bmi; set
            {
                try
                {
                    SetProperty(ref _Bmi, value);

                    if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                    {
                        UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("Bmi", _Bmi);
                    }
                }
                catch (Exception )
                {
                }
            }
        }
        public int BmiMin { get => _BmiMin; set
            {
                SetProperty(ref _BmiMin, value);

                if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                {
                    UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("BmiMin", _BmiMin);
                }
            }
        }
        public int  BmiMax { get => _BmiMax; set
            {
                SetProperty(ref _BmiMax, value);

                if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                {
                    UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("BmiMax", _BmiMax);
                }
            }
        }
        public KidsOptions KidsOption { get => _KidsOption; set
            {
                SetProperty(ref _KidsOption, value);

                if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                {
                    UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("KidsOption", _KidsOption);
                }
            }
        }
        public Diets Diet { get => _Diet; set
            {
                SetProperty(ref _Diet, value);

                if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                {
                    UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("Diet", _Diet);
                }
            }
        }
        public DecisionMakingTypecasts DecisionMakingTypecast { get => _DecisionMakingTypecast; set
            {
                SetProperty(ref _DecisionMakingTypecast, value);

                if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                {
                    UpdateMyAttributeInDbAndFetchNewPersonesLikeMe("DecisionMakingTypecast", _DecisionMakingTypecast);
                }
            }
        }

        public string Email { get => _Email; set
            {
                SetProperty(ref _Email, value);

                if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                {
                    // Saved immediately on its own task instead of through the idle queue, so an
                    // Email edit does not start the timer or trigger a fetch.
                    var task = Task.Factory.StartNew(async () => await FirebaseDBHelper.Instance.UpdateAttribute("Email", _Email ));
                }
                if((this is Me))
                {
                    // Error texts are re-evaluated after every change, on the page as at load.
                    ReEvaluateCurrentErrorTexts();
                }
            }
        }

        public List<object> SelectedCountries { get => _SelectedCountries; set
            {
                try
                {
                    // Null and the current instance are ignored, so a list edited in place must be
                    // assigned as a new list to be processed.
                    if (value != null && value != _SelectedCountries)
                    {
                        SetProperty(ref _SelectedCountries, value);

                        // Computed first because the pruning below tests each chosen city against
                        // it. For example, going from countries A and B to only A removes every
                        // chosen city that is not in A's city list.
                        AllCitiesInSelectedCountries = FirebaseDBHelper.GetAllCitiesInSelectedCountries(_SelectedCountries);
                        // Drops chosen cities that no longer belong to any selected country; the
                        // list is edited in place, hence the manual notify and the save below.
                        var NumItemsRemoved = SelectedCities?.RemoveAll( c => _AllCitiesInSelectedCountries.Contains(c) == false);
                        // NumItemsRemoved is null when SelectedCities is null, and null > 0 is
                        // false, so nothing is raised or saved for cities in that case.
                        if (NumItemsRemoved > 0)
                        {
                            RaisePropChanged(nameof(SelectedCities));
                        }
                        ReEvaluateCurrentErrorTexts();


                        if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                        {
                            try
                            {
                                // Countries are always saved here, cities only when pruning
                                // changed them. This save and the fetch below run at once, without
                                // the idle timer, on the caller's thread.
                                var task = Task.Factory.StartNew(async () => await FirebaseDBHelper.Instance.UpdateSelectedCountries(_SelectedCountries));
                                if (NumItemsRemoved > 0)
                                {
                                    task = Task.Factory.StartNew(async () => await FirebaseDBHelper.Instance.UpdateSelectedCities(_SelectedCities));
                                }

                                ((Me)this).FetchAndOrgenizePersonsLikeMe(); 
                            }
                            catch (Exception )
                            {
                            }
                        }
                    }
                }
                catch (Exception )
                {
                }

            }
        }
        public List<object> SelectedCities { get => _SelectedCities; set
            {
                
                if (value != null && value != _SelectedCities)
                {
                    try
                    {
                        SetProperty(ref _SelectedCities, value);
                        ReEvaluateCurrentErrorTexts();


                        if (MainPage.IsPostUIBindingContextSet == true && (this is Me) == true)
                        {
                            var task = Task.Factory.StartNew(async () => await FirebaseDBHelper.Instance.UpdateSelectedCities(_SelectedCities));
                            // With no country selected, the fetch is skipped, but the cities save
                            // above still runs.
                            if (_SelectedCountries.Count > 0)
                            {
                                (this as Me).FetchAndOrgenizePersonsLikeMe();
                            }
                        }
                    }
                    catch (Exception )
                    {
                    }
                }
            }
        }
        [JsonIgnore]
        public List<string> AllCitiesInSelectedCountries { get => _AllCitiesInSelectedCountries; set => SetProperty(ref _AllCitiesInSelectedCountries, value); }

        /// <summary>
        /// First normalizes this person's own like powers, then sums the fractions of the likes
        /// whose Name also appears among the searcher's likes; the searcher's powers play no part.
        /// Two shared names with fractions 0.5 and 1 give 1.5, and no shared names give 0. If
        /// SearcherLikes is null, the exception is swallowed and the old rating stays.
        /// </summary>
        public void RecalculateMatchRating(IEnumerable<Like> SearcherLikes)
        {
            try
            {
                RecalculateRelativeToOtherLikesProperties();
                var MutualLikes = Likes.Values.Where(l => SearcherLikes.Any(ll => ll.Name == l.Name));
                var Sum = MutualLikes.Sum( l => l.RelativeToOtherLikesFracPower);
                SearchMatchRating = Math.Round(Sum, 1);
            }
            catch (Exception )
            {
            }
        }
        double _SearchMatchRating;
        [JsonIgnore]
        public double SearchMatchRating { get => _SearchMatchRating; set => SetProperty(ref _SearchMatchRating, value); }
        bool _IsSearchMatchSelected;
        [JsonIgnore]
        public bool IsSearchMatchSelected { get => _IsSearchMatchSelected; set => SetProperty(ref _IsSearchMatchSelected, value); }
        [JsonIgnore]
        public ICommand IsSearcherMatchSelectedCommand { get; set; }
        [JsonIgnore]
        public bool IsThisPersonIsMe { get; set; }
        public Dictionary<string, Like> Likes
        {
            get => _Likes;
            set
            {
                
                try
                {

                    // Handlers are detached from the outgoing likes before the swap, so those Like
                    // objects stop calling into this instance.
                    if (IsThisPersonIsMe == true)
                    {
                        _Likes?.Values.ForEach(s => s.LikeRatingEffectingParameterChanged -= (this as Me).OnLikeRatingEffectingParameterChanged);
                    }


                    SetProperty(ref _Likes, value);

                    if (_Likes != null && _Likes.Count > 0)
                    {
                        if (this is Me)
                        {
                            _Likes?.Values.ForEach(s => s.LikeRatingEffectingParameterChanged += (this as Me).OnLikeRatingEffectingParameterChanged);
                        }
                        // Recomputes only when some fraction is 0. A like whose power equals
                        // Like.MinimumLikePower also computes to 0, so such a like triggers the
                        // recompute as well.
                        if (_Likes.Values.Any(l => l.RelativeToOtherLikesFracPower == 0))
                        {
                            RecalculateRelativeToOtherLikesProperties();
                        }
                    }
                }
                catch (Exception )

                {
                }
            }
        }
        public void RecalculateRelativeToOtherLikesProperties()
        {
            try
            {
                RecalculateRelativeToOtherLikesPower();
            }
            catch (Exception )
            {
            }
        }
        /// <summary>
        /// Maps each power linearly onto 0..1, between Like.MinimumLikePower and the highest power
        /// present. If the minimum were 1, powers 1, 3 and 5 would give 0, 0.5 and 1. When the
        /// highest power equals the minimum, each of n likes gets 1/n, for example 0.25 for 4
        /// likes. With no likes, Max throws and nothing is set.
        /// </summary>
        void RecalculateRelativeToOtherLikesPower()
        {
            try
            {
                double LikesMaximumPower = _Likes.Values.Max(s => s.Power);
                double LikesMinPower = Like.MinimumLikePower;
                var LikesMinMaxDeltaPower = LikesMaximumPower - LikesMinPower;
                _Likes.Values.ForEach(s => s.RelativeToOtherLikesFracPower = (LikesMinMaxDeltaPower == 0) ? (1d / _Likes.Count) : (s.Power - LikesMinPower) / LikesMinMaxDeltaPower);
            }
            catch (Exception )
            {
            }
        }

        Like _SelectedLike;
        [JsonIgnore]
        public Like SelectedLike { get => _SelectedLike;
            set
            {
                try
                {
                    SetProperty(ref _SelectedLike, value);
                }
                catch (Exception )
                {
                }
            }
        }
    }

    /// <summary>
    /// Shape of a person as read from the database; its likes are read into Person.Likes, whose
    /// relative powers RecalculateMatchRating computes.
    /// </summary>
    public class PersonFromDB : Person
    {
        public string AddRemoveEditLikeName { get; set; } = "";
        public string FirebaseDbKey { get; set; }
        /// <summary>
        /// Plain auto-properties, so setting them runs none of the saving, pruning or fetching that
        /// SelectedCountries and SelectedCities do.
        /// </summary>
        public List<object> DbSelectedCountries { get; set; }
        public List<object> DbSelectedCities { get; set; }
        public PersonFromDB()
        {
        }
    }
}
