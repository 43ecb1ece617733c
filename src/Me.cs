/*
 * Holds the app user's own profile as a Person, along with the view-model state for editing likes
 * and browsing matching persons. The constructor builds Xamarin.Forms commands that drive each
 * flow. Adding or deleting a like writes to the cloud through FirebaseDBHelper, replaces the Likes
 * dictionary and then re-fetches matches. The fetch empties MatchingPersonsLikeMe, fills it on the
 * main thread, rescores each person against this user's likes and sorts by rating, while the list
 * setter points each match's SelectedLike at the like with this user's selected name. Rating
 * changes on likes subscribed here rerun that scoring, and SetProperty raises the change
 * notifications bound views follow.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    public class Me : Person
    {
        /// <summary>
        /// Backing field for IsMyUIPartIsBusy; only the property setter raises a change
        /// notification.
        /// </summary>
        [JsonIgnore]
        bool _IsMyUIPartIsBusy;
        [JsonIgnore]
        bool _IsPLMUIPartIsBusy;
        /// <summary>
        /// Backing fields for the location properties, which carry no JsonIgnore and so, unlike
        /// most properties here, are serialised by Newtonsoft.Json's default contract.
        /// </summary>
        string _CountryByCurrLoc;
        string _CityByCurrLoc;
        Person _SearchMatchEnlargedPerson;
        int _NumOfMatchingGenderInCountryAndCity;
        #region 'Match Setter'
        /// <summary>
        /// Starts as an empty list so the Count checks elsewhere do not meet null before the first
        /// fetch completes.
        /// </summary>
        List<Person> _MatchingPersonsLikeMe = new List<Person>();
        bool bUpdateAddRemoveEditLikeName2DB;
        string _AddRemoveEditLikeName;
        #endregion 'match setter'

        /// <summary>
        /// Raised twice in the delete flow: with false plus title, body and button text when
        /// deletion is requested, and with true just before the deletion runs.
        /// </summary>
        public event EventHandler<ShowModalDialogEventArgs> ShowModalDialog;

        #region 'UI Commands'

        [JsonIgnore]
        public ICommand NewLikeTagCommand { get; set; }

        [JsonIgnore]
        public ICommand DeleteSelectedLikeTagCommand { get; set; }

        [JsonIgnore]
        public ICommand UpdateSelectedLikeNameCommand { get; set; }

        [JsonIgnore]
        public ICommand PublisherCommand { get; set; }

        [JsonIgnore]
        public ICommand SearcherCommand { get; set; }

        [JsonIgnore]
        public ICommand EditCommand { get; set; }

        [JsonIgnore]
        public ICommand ViewCommand { get; set; }

        [JsonIgnore]
        public ICommand IsShowingEnlargedSerchMachedPublisherCommand { get; set; }

        [JsonIgnore]
        public ICommand SelectCountriesCommand { get; set; }

        [JsonIgnore]
        public ICommand SelectCitiesCommand { get; set; }

        [JsonIgnore]
        public ICommand SelectCitiesInSelectedCountriesCommand { get; set; }

        [JsonIgnore]
        public ICommand SelectCountriesCitiesCloseCommand { get; set; }

        [JsonIgnore]
        public ICommand SetViewToLikesEditCommand { get; set; }

        [JsonIgnore]
        public ICommand SetViewToSearchAndParametersCommand { get; set; }
        
        #region 'buttons'

        #region 'Match Tab'
        [JsonIgnore]
        public ICommand SendEmailToAllSelectedMatchesCommand { get; set; }
        #endregion 'Match Tab'
        #region 'Modal Dialog'
        [JsonIgnore]
        public ICommand ModalDialogUserClickedCommand { get; set; }

        #endregion 'Modal Dialog'

        #endregion 'buttons'

        #region 'multiselect'
        [JsonIgnore]
        public ICommand SelectGenderCommand { get; set; }
        [JsonIgnore]
        public ICommand SelectReligionCommand { get; set; }
        [JsonIgnore]
        public ICommand SelectGeneralLookCommand { get; set; }
        [JsonIgnore]
        public ICommand SelectDietCommand { get; set; }
        [JsonIgnore]
        public ICommand SelectKidsCommand { get; set; }
        [JsonIgnore]
        public ICommand SelectDecisionMakingTypecastCommand { get; set; }


        #endregion 'multiselect'

        #endregion 'UI Commands'


        #region 'UI Parts Binding'
        [JsonIgnore]
        public bool IsMyUIPartIsBusy
        {
            get { return _IsMyUIPartIsBusy; }
            set { SetProperty(ref _IsMyUIPartIsBusy, value); }
        }

        [JsonIgnore]
        public bool IsPLMUIPartIsBusy
        {
            get { return _IsPLMUIPartIsBusy; }
            set { SetProperty(ref _IsPLMUIPartIsBusy, value); }
        }

        public string CountryByCurrLoc
        {
            get { return _CountryByCurrLoc; }
            set { SetProperty(ref _CountryByCurrLoc, value); }
        }

        public string CityByCurrLoc
        {
            get { return _CityByCurrLoc; }
            set { SetProperty(ref _CityByCurrLoc, value); }
        }

        [JsonIgnore]
        public LikeMode LikeMode { get; set; }

        [JsonIgnore]
        public LikeMode CurrentLikesMode => LikeMode;
        #endregion

        /// <summary>
        /// Runs InitTmrUserIdle before the try, so an exception from it escapes the constructor,
        /// while one thrown while building commands is swallowed and leaves the remaining command
        /// properties null.
        /// </summary>
        public Me() : base()
        {
            InitTmrUserIdle();
            try
            {

                SendEmailToAllSelectedMatchesCommand = new Command(async (param) =>
                {
                    // Only matches with IsSearchMatchSelected set contribute their Email, so with
                    // three selected persons all three addresses reach SendEmail.
                    await SendEmail(ContactRequestEmail_Subject, ContactRequestEmail_Body, MatchingPersonsLikeMe.Where(p => p.IsSearchMatchSelected).Select(p => p.Email).ToList());
                });

                SelectGenderCommand = new Command((param) =>
                {
                    // The parameter must be the integer text of an enum member, e.g. "2" becomes
                    // (Genders)2; the cast does not check that the number is a defined member, and
                    // the five commands below work the same way.
                    Gender =(Genders)int.Parse(param.ToString());
                });
                
                SelectReligionCommand = new Command((param) =>
                {
                    Religion = (Religions)int.Parse(param.ToString());
                });
                
                SelectGeneralLookCommand = new Command((param) =>
                {
                    GeneralLook = (GeneralLooks) int.Parse(param.ToString());
                });
                
                SelectDietCommand = new Command((param) =>
                {
                    Diet = (Diets) int.Parse(param.ToString());
                });
                
                SelectKidsCommand = new Command((param) =>
                {
                    KidsOption = (KidsOptions) int.Parse(param.ToString());
                });

                SelectDecisionMakingTypecastCommand = new Command((param) =>
                {
                    DecisionMakingTypecast = (DecisionMakingTypecasts) int.Parse(param.ToString());
                });



                NewLikeTagCommand = new Command(async (param) =>
               {

                   try
                   {
                       // The name is uppercased here as well, matching the uppercase form the
                       // AddRemoveEditLikeName setter stores.
                       Like like = new Like(AddRemoveEditLikeName.ToUpper());
                       // The cloud insert comes first because its returned key becomes the
                       // dictionary key below.
                       like.FirebaseDbKey = await FirebaseDBHelper.Instance.AddNewLike(like); //add the new like to the cloud
                       like.LikeRatingEffectingParameterChanged += OnLikeRatingEffectingParameterChanged;
                       like.IsMyLike = true;
                       // A new dictionary is built rather than adding to Likes, so the assignment
                       // below hands the property a new instance.
                       Dictionary<string, Like> likes = new Dictionary<string, Like>(Likes); //add the new like to the collection in this instance
                       // Dictionary.Add throws on a key already present; the catch swallows it and
                       // Likes keeps its old contents.
                       likes.Add(like.FirebaseDbKey, like);
                       SelectedLike = like;
                       Likes = likes; // fire the property set event to also update the local storage
                       // Not awaited, so the command finishes while the match list is still being
                       // refetched.
                       FetchAndOrgenizePersonsLikeMe();
                   }
                   catch (Exception ex)
                   {
                   }

               });

                UpdateSelectedLikeNameCommand = new Command(async (param) =>
                {
                    // Renames in place; with no selected like the command does nothing.
                    if (SelectedLike != null)
                        SelectedLike.Name = AddRemoveEditLikeName;
                });

                DeleteSelectedLikeTagCommand = new Command(async (param) =>
               {
                   // Only asks for confirmation; the like is removed later by
                   // ModalDialogUserClickedCommand.
                   this.ShowModalDialog?.Invoke(this, new ShowModalDialogEventArgs(false)
                   {
                       Title = "Delete 'Like' ?",
                       Body = "Are you sure that you want to delete selected 'Like?",
                       ButtonText = "yes",
                   });                      
               });




                ModalDialogUserClickedCommand = new Command(async (param) =>
                {
                    // The event with true is raised before the deletion starts, so subscribers are
                    // notified even if the deletion then fails.
                    this.ShowModalDialog?.Invoke(this, new ShowModalDialogEventArgs(true));
                    await DeleteSelectedLikeAsync();
                });


            }
            catch (Exception e)
            {
            }
        }


        public void OnLikeRatingEffectingParameterChanged(object sender, RatingEffectingParameters e)
        {
            try
            {
                // The likes' relative values are refreshed first, because the match rescoring
                // below reads Likes.
                RecalculateRelativeToOtherLikesProperties();
                // With no matches loaded there is nothing to rescore, so the reorder is skipped.
                if (_MatchingPersonsLikeMe != null && _MatchingPersonsLikeMe.Count > 0)
                {
                    RecalculateAndReorderPersonsLikeMe();
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// A press on a like in the cloud selects it.
        /// </summary>
        public void OnLikeWRatingPress(Grid grdPressed, Like like)
        {
            SelectedLike = like;
        }

        /// <summary>
        /// Intentionally empty; releasing a pressed like changes nothing.
        /// </summary>
        public void OnLikeWRatingUnpress(Grid grdPressed, Like like)
        {
        }

        #region 'Match Setter'
        [JsonIgnore]
        public Person SearchMatchEnlargedPerson
        {

            get { return _SearchMatchEnlargedPerson; }
            set
            {
                SetProperty(ref _SearchMatchEnlargedPerson, value);
            }
        }


        [JsonIgnore]
        public List<Person> MatchingPersonsLikeMe
        {
            get { return _MatchingPersonsLikeMe; }
            set
            {
                // The copy loop below only runs when there are matches and a selected like;
                // otherwise each match keeps its current SelectedLike.
                SetProperty(ref _MatchingPersonsLikeMe, value); //fire the change event
                try
                {
                    if(_MatchingPersonsLikeMe != null && _MatchingPersonsLikeMe.Count > 0 && SelectedLike !=  null)
                    {
                        // Matching is by Name, so a match holding no like with that name gets
                        // null; if one match's Likes is null the loop stops there and the catch
                        // leaves the rest unchanged.
                        _MatchingPersonsLikeMe.ForEach((mtcu) =>
                        {
                            // SelectedLike is the person's was isSelected in Likes property, so copy it.
                            mtcu.SelectedLike = mtcu.Likes.Values.FirstOrDefault((s) => (s.Name == SelectedLike.Name));
                        });
                    }
                }
                catch(Exception ex)
                {
                }
            }
        }
        [JsonIgnore]
        public int NumOfMatchingGenderInCountryAndCity
        {
            get { return _NumOfMatchingGenderInCountryAndCity; }
            set { SetProperty(ref _NumOfMatchingGenderInCountryAndCity, value); }
        }

        public void RecalculateAndReorderPersonsLikeMe()
        {
            try
            {
                // Each person's SearchMatchRating is recomputed against this user's current likes
                // before sorting.
                _MatchingPersonsLikeMe.ForEach((plm) =>
                {
                    plm.RecalculateMatchRating(Likes.Values);
                });

                // Assigning through the property, not the field, raises the change notification
                // and reapplies the SelectedLike copy; ratings 3, 7, 5 come out as 7, 5, 3, and
                // because the sort is stable, equal ratings keep their prior order.
                this.MatchingPersonsLikeMe = _MatchingPersonsLikeMe.OrderByDescending(plm => plm.SearchMatchRating).ToList();
            }
            catch (Exception e)
            {
            }
        }

        #endregion 'Match Setter' 

        #region 'Add/Remove/Edit Like instance Setter'
        [JsonIgnore]
        public string AddRemoveEditLikeName
        {
            get { return _AddRemoveEditLikeName; }
            set
            {
                try
                {
                    // Compares the raw value with the stored uppercase text, so "abc" after "ABC"
                    // passes and stores "ABC" again; a null value throws at ToString and the catch
                    // leaves the field as it was.
                    if (value != _AddRemoveEditLikeName)
                    {
                        SetProperty(ref _AddRemoveEditLikeName, value.ToString().ToUpper());

                        // Typing the name of an existing like selects it: with likes "TENNIS" and
                        // "JAZZ", entering "jazz" selects the JAZZ like; a name with no like keeps
                        // the current selection.
                        if (SelectedLike?.Name != _AddRemoveEditLikeName)
                        {
                            Like like = Likes?.Values.FirstOrDefault(s => s.Name == _AddRemoveEditLikeName);
                            if (like != null)
                                SelectedLike = like;
                        }
                        if (MainPage.IsPostUIBindingContextSet)
                        {
                            // The result is discarded, so any effect comes from the
                            // IsThisPersonIsMe getter, and it is read only after MainPage reports
                            // its binding context set.
                            _ = IsThisPersonIsMe;
                        }
                    }
                }
                catch (Exception e)
                {
                }

            }
        }

        #endregion 'Add/Remove/Edit Like tag UI Instance Setter' 

        #region 'Metodes (no-async)'
        /// <summary>
        /// clones public get set properties
        /// </summary>
        public static Me GetClone(Me me)
        {
            Me clone = new Me();
            // Copies each public property value by reflection onto a newly constructed Me;
            // reference-typed values end up shared by both objects, not duplicated.
            foreach (var propInfo in me.GetType().GetProperties())
            {
                propInfo.SetValue(clone, propInfo.GetValue(me));
            }

            return (clone);
        }

        #endregion 'Metodes (no-async)'

        #region 'Metodes (async)'

        private async Task DeleteSelectedLikeAsync()
        {
            try
            {
                Dictionary<string, Like> likes = new Dictionary<string, Like>(Likes); // remove the the selected like object from the collection
                // Only the local copy changes here; Likes is replaced only after the cloud delete
                // succeeds, so a failed delete leaves Likes unchanged.
                likes.Remove(SelectedLike.FirebaseDbKey);


                // A null SelectedLike throws on FirebaseDbKey, and the catch ends the method with
                // nothing deleted.
                await FirebaseDBHelper.Instance.DeleteLike(SelectedLike.FirebaseDbKey); // delete it from the cloud
                // Unsubscribe, once it is gone from the cloud, so the removed like no longer
                // triggers re-ranking.
                SelectedLike.LikeRatingEffectingParameterChanged -= OnLikeRatingEffectingParameterChanged;


                // need to reset the list of likes
                Likes = likes; // fire the property Set event to also update the local storage
                // Picks the replacement through AddRemoveEditLikeName, whose setter also selects
                // the like with that name.
                if (Likes != null && Likes.Count > 0)
                {
                    // Takes the first like in the dictionary's enumeration order.
                    var like = Likes.Values.FirstOrDefault();
                    if (like != null)
                    {
                        AddRemoveEditLikeName = like.Name;
                    }
                    else AddRemoveEditLikeName = "";
                }
                else AddRemoveEditLikeName = "";


                //recalculate the match items, order the by the recalculated match rating
                await FetchAndOrgenizePersonsLikeMe();
            }
            catch (Exception ex)
            {
            }
        }

        public async Task FetchAndOrgenizePersonsLikeMe()
        {
            try
            {
                // Busy flag marks the match area as loading until the fetch ends.
                IsPLMUIPartIsBusy = true;
                // Holds the busy state for one second before the list is emptied.
                await Task.Delay(1000);
                // Assigning through the property raises the change notification, and the empty
                // list skips the setter's copy loop.
                this.MatchingPersonsLikeMe = new List<Person>(); //reset the list with the new country and city of the UI selected values
                // Unwrap waits for the inner async lambda; without it the await ends as soon as
                // the fetch starts and the count below would read the empty list. The list is set
                // on the main thread, which the page's views bound to it need; a failed fetch gives
                // an empty list.
                await Task.Factory.StartNew(async () => 
                {
                    var persons = await FirebaseDBHelper.Instance.GetPersonsLikeMe2(this) ?? new List<Person>(); //fetch a new list
                    await Device.InvokeOnMainThreadAsync(() => this.MatchingPersonsLikeMe = persons);
                    }).Unwrap();
                // Counts the fetched list before ranking, e.g. 12 persons gives 12; sorting does
                // not change the count.
                this.NumOfMatchingGenderInCountryAndCity = this.MatchingPersonsLikeMe.Count;
                //recalculate the match items, order the by the recalculated match rating
                if (_MatchingPersonsLikeMe != null && _MatchingPersonsLikeMe.Count > 0)
                {
                    // Rescoring and sorting only run when the fetch returned anyone.
                    RecalculateAndReorderPersonsLikeMe();
                }

                // Reached only when no step above throws.
                IsPLMUIPartIsBusy = false;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The same fetch; the sorting and location arguments are not used by it.
        /// </summary>
        public Task FetchAndOrgenizePersonsLikeMe(SortingEnums.WorkReportSpreadsheetStyleEnum WorkReportSpreadsheetStyle, SortingEnums.LocationbyCountryOrByCountryAndCityEnum Locationby,
            bool IsAnyCountry, int nPersons, short refHoldMax, int AlsoAllPersonsWLocationFlags)
        {
            // Returns the parameterless fetch's task directly, so awaiting this overload awaits
            // that whole fetch.
            return FetchAndOrgenizePersonsLikeMe();
        }

        public async Task SendEmail(string subject, string body, List<string> recipients)
        {
            try
            {
                // One recipient goes in To; several go in Bcc, so with three selected matches none
                // of them sees the others' addresses; an empty list leaves both null.
                var message = new Xamarin.Essentials.EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients.Count == 1 ? recipients : null,  
                    Bcc = recipients.Count > 1 ? recipients : null,
                };

                // Opens the device's mail composer rather than sending directly; an unsupported
                // device raises FeatureNotSupportedException, which is caught below.
                await Xamarin.Essentials.Email.ComposeAsync(message);
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
            }
            catch (Exception ex)
            {
                // Some other exception occurred
            }
        }
        #endregion 'Metodes (async)' 

        /// <summary>
        /// Subject and body used by SendEmailToAllSelectedMatchesCommand.
        /// </summary>
        public static readonly string ContactRequestEmail_Subject = "Someone Like Me - Request for contact";
        public static readonly string ContactRequestEmail_Body = "Hi,\n\n It seems that me & you are much a like.\n\n Reply me if you want to know each other better.\n\nbye.";
    }
}
