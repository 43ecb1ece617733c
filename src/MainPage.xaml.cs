/*
 * Loads the user's last saved profile and binds it to the page, dimming and disabling the main
 * grid while the load runs. The constructor registers the code-built templates and then starts an
 * unawaited background task. On the main thread that task loads and binds the profile, marks each
 * like as the user's own, runs a stamp-and-shake animation, tries to match the device location to
 * a known country and city, fetches matching persons and runs a delayed one-off init. Enlarging a
 * match is a three-step sequence that must run in order: PlaceScaledViewOverPressedSearchMatch
 * stores the pressed match and its Y offset in fields, EnlargeSearchMatchAnimation grows the
 * board, and ReverseEnlargedSearchMatchAnimation reads those fields to shrink it back. Touches on
 * the tag cloud keep the pressed cell, its label and the start points in fields from Pressed
 * through Moved to Released, so the label can be dragged and, on release, snapped back and the
 * matches refetched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TouchTracking;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    using SomeoneLikeMe.Helpers;

    public partial class MainPage : ContentPage
    {
        #region private uint BewareStampAnimationDuration
        /// <summary>
        /// Length in milliseconds of the stamp's fade and its scale. Both use this same value, so
        /// the stamp fades in while it grows.
        /// </summary>
        private uint BewareStampAnimationDuration = 1000;
        #endregion private uint BewareStampAnimationDuration

        #region private uint EnlargeSearchMatchAnimationDurationMilSec
        /// <summary>
        /// Shared length in milliseconds for the modal dialog fades and for every enlarge and
        /// reverse animation below. Because the parallel FadeTo, ScaleTo and TranslateTo calls
        /// share it, they all finish together.
        /// </summary>
        private uint EnlargeSearchMatchAnimationDurationMilSec = 500;
        #endregion private uint EnlargeSearchMatchAnimationDurationMilSec

        #region private Easing EnlargeSearchMatchAnimationEasing
        /// <summary>
        /// Easing that goes with the duration above in the same animations.
        /// </summary>
        private Easing EnlargeSearchMatchAnimationEasing = Easing.CubicIn;
        #endregion private Easing EnlargeSearchMatchAnimationEasing

        #region private Grid grdMatchedTagsCloudScaledNow
        /// <summary>
        /// Match grid that is enlarged now. PlaceScaledViewOverPressedSearchMatch sets it, and both
        /// enlarge animations read it, so it must be set before either of them runs.
        /// </summary>
        private Grid grdMatchedTagsCloudScaledNow;
        #endregion private Grid grdMatchedTagsCloudScaledNow

        #region private double OriginalTranslationY
        /// <summary>
        /// Y offset at which the enlarged board was first laid over the match.
        /// ReverseEnlargedSearchMatchAnimation translates back to this stored value.
        /// </summary>
        private double OriginalTranslationY;
        #endregion private double OriginalTranslationY

        /// <summary>
        /// Cell found under the finger at Pressed. Moved and Released reuse it.
        /// </summary>
        private Grid grdPressedLocation;
        /// <summary>
        /// Children per row passed to GetColumnLayout when it maps a touch point to a cell.
        /// </summary>
        private int NumOfChiledsPerRow = 4;
        /// <summary>
        /// Holds the press point first. During Moved it holds the label's new translation.
        /// </summary>
        private Point TouchPressedLocation;
        /// <summary>
        /// Finger point at press time, the base for every drag delta.
        /// </summary>
        private Point TouchTrackingStartLocation;
        /// <summary>
        /// Label of the pressed cell. Null means no drag is in progress, and Moved and Released
        /// check for that.
        /// </summary>
        private Label TouchTrackingStartLabel;
        private Point TouchTrackingStartLabelTranslateXY;
        /// <summary>
        /// Profile loaded in the constructor. It stays null until the load succeeds, which is why
        /// the touch handlers check it.
        /// </summary>
        private Me MvmME;
        private double Spacing;

        /// <summary>
        /// Static, so every instance shares it. The constructor resets it to false.
        /// </summary>
        public static bool IsPostUIBindingContextSet { get; set; } = false;

        public MainPage()
        {
            try
            {
                InitializeComponent();
                SetCodeBuiltTemplates();

                // Dims and blocks the main grid while the profile is still loading.
                gridMain.Opacity = 0.5f;
                gridMain.IsEnabled = false;
                MainPage.IsPostUIBindingContextSet = false;

                // The attributes panel starts on top. ThingsILike_Clicked and MyAttributes_Clicked
                // raise one panel or the other.
                grdME.RaiseChild(grdMyAttributes);
                // The outer task is never awaited. A failed load is told to the user and leaves
                // the page dimmed; any other exception inside ends in the empty catches below.
                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        // Runs on the main thread because it drives the activity indicator and
                        // sets BindingContext.
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            actindMe.IsRunning = true;
                            try
                            {
                                MvmME = await FirebaseDBHelper.Instance.GetLastSavedMe();

                                //set the my-like-flag by default.
                                for (int i = 0; i < MvmME.Likes.Count; i++)
                                {
                                    // ElementAt(i) reads the likes pair by pair. Each Like gets
                                    // its own key copied into FirebaseDbKey and is flagged as the
                                    // user's own.
                                    var item = MvmME.Likes.ElementAt(i);
                                    item.Value.FirebaseDbKey = item.Key;
                                    item.Value.IsMyLike = true;
                                }
                                // Setting BindingContext triggers OnBindingContextChanged, which
                                // subscribes to the profile's ShowModalDialog event.
                                BindingContext = MvmME;
                            }
                            catch (Exception e)
                            {
                                // No profile could be loaded: say so, and start no further.
                                actindMe.IsRunning = false;
                                await DisplayAlert("Someone Like Me", "Your profile could not be loaded. Check the connection and start the app again.", "OK");
                                // This return leaves only the inner main-thread lambda. The outer
                                // task goes on to the BindingContext check below.
                                return;
                            }

                            MvmME.PropertyChanged += (s, e) =>
                            {

                                if (e.PropertyName == "CurrentErrorTexts")
                                {

                                }
                            };

                            var errCount = (BindingContext as Person).CurrentErrorTexts.Count;
                        });

                        // The stamp, location and match steps run only when a context is bound.
                        if (BindingContext != null)
                        {
                            await Device.InvokeOnMainThreadAsync(async () =>
                            {
                                actindMe.IsRunning = false;
                                MvmME.IsPLMUIPartIsBusy = true;
                            });

                            // Marshalled to the main thread, like the surrounding UI changes.
                            await Device.InvokeOnMainThreadAsync(() => this.InputTransparent = false);

                            await Device.InvokeOnMainThreadAsync(async () =>
                            {
                                // DoBewareStampAnimation is async void, so this call returns at
                                // once. The animation then runs on its own, starting after its 1.5
                                // second delay.
                                DoBewareStampAnimation();
                            });

                            try
                            {
                                try
                                {
                                    // Lowest accuracy is requested. A null result skips geocoding,
                                    // so the country and city fields keep their earlier values.
                                    Location userLocation = await Geolocation.GetLocationAsync(new Xamarin.Essentials.GeolocationRequest(GeolocationAccuracy.Lowest));
                                    if (userLocation != null)
                                    {
                                        Console.WriteLine(
                                            $"Latitude: {userLocation.Latitude}, Longitude: {userLocation.Longitude}, Altitude: {userLocation.Altitude}");

                                        // Only the first placemark of the reverse-geocoding result
                                        // is used.
                                        var placemarks = await Geocoding.GetPlacemarksAsync(userLocation);
                                        var placemark = placemarks?.FirstOrDefault();

                                        // The country is resolved from the placemark's country
                                        // name. The city is resolved from the same country name
                                        // together with the locality and the admin area.
                                        if (placemark != null)
                                        {
                                            (BindingContext as Me).CountryByCurrLoc = GetClosestCountryName(placemark.CountryName);

                                            (BindingContext as Me).CityByCurrLoc = GetClosestCityName(placemark.CountryName, placemark.Locality, placemark.AdminArea);
                                        }
                                    }
                                }
                                catch (FeatureNotSupportedException fnsEx)
                                {
                                    // Handle not supported on device exception
                                }
                                catch (FeatureNotEnabledException fneEx)
                                {
                                    // Handle not enabled on device exception
                                }
                                catch (PermissionException pEx)
                                {
                                    // Handle permission exception
                                }
                                catch (Exception ex)
                                {
                                    // Unable to get location
                                }
                            }
                            catch (Exception)
                            {
                            }

                            await Task.Delay(1000);
                            // Fetches the matching persons once, after the location step and a one
                            // second pause.
                            await Device.InvokeOnMainThreadAsync(() => MvmME.FetchAndOrgenizePersonsLikeMe());
                            // Runs last, after the match list has been requested.
                            await Device.InvokeOnMainThreadAsync(DelayedOneOffInitAsync);
                        }
                    }
                    catch (AggregateException aggEx)
                    {
                    }
                    catch (Exception ex)
                    {
                    }
                });
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Registers the templates built in code, which XAML can't call, and hangs those that the
        /// named elements show.
        /// </summary>
        void SetCodeBuiltTemplates()
        {
            // The page itself is passed to the tag and country templates as parentValues and as
            // root.
            var parentValues = new object[] { this };
            // Resources here can't be declared in XAML, so they are added in code before any
            // lookup by key.
            Resources.Add("TagDataTemplate", new DataTemplate(new TagLabelTemplate { parentValues = parentValues, root = this }.LoadDataTemplate));
            Resources.Add("TagsCloudInFrameDataTemplate", CreateLikeTagsTemplate());
            Resources.Add("HorizontalScrolledItemTemplate", CreateTagTemplate());

            // These Resources lookups work only because the three Add calls above ran first.
            BindableLayout.SetItemTemplate(grdMyTagsCloudInFrame, (DataTemplate)Resources["TagsCloudInFrameDataTemplate"]);
            // The match container and the enlarged board use the same LoadDataTemplate factory, so
            // the enlarged board shows the same kind of view as the match under it.
            BindableLayout.SetItemTemplate(abslSearcherMTCUs, new DataTemplate(LoadDataTemplate));
            BindableLayout.SetItemTemplate(grdEnlargedMatchedPersonBoard, new DataTemplate(LoadDataTemplate));
            collvCountries.ItemTemplate = CreateCountryTemplate();
            collvCities.ItemTemplate = new DataTemplate(new CityRowTemplate().LoadDataTemplate);
            BindableLayout.SetItemTemplate(stlSelectedCountries, new DataTemplate(new CountryBadgeTemplate { parentValues = parentValues, root = this }.LoadDataTemplate));
            BindableLayout.SetItemTemplate(stlSelectedCities, CreateFirstUserCountTemplate());
        }

        private async void BlinkErrorWarningSign()
        {
        }

        /// <summary>
        /// Takes the first known city of the country whose lowercased name contains the lowercased
        /// locality. For example, the locality "springfield" matches a city named "West
        /// Springfield". If none matches, it falls back to the words of the admin area. It returns
        /// "" when nothing matches or when anything throws, such as a null locality.
        /// </summary>
        string GetClosestCityName(string CountryNameByCurrLoc, string LocalityByCurrLoc, string AdminAreaByCurrLoc)
        {
            try
            {
                List<string> AllCityNamesOfCurrCtry = FirebaseDBHelper.GetAllCitiesInSelectedCountries(new List<object> { CountryNameByCurrLoc });
                var trialCityName = AllCityNamesOfCurrCtry.FirstOrDefault(cn => cn.ToLower().Contains(LocalityByCurrLoc.ToLower()));

                if (!string.IsNullOrEmpty(trialCityName))
                {
                    return trialCityName;
                }

                // Splits the admin area on spaces. For example, "North Holland" gives "North" and
                // "Holland".
                var city = AdminAreaByCurrLoc.Split(' ');

                // Intersect compares exactly and is case-sensitive, unlike the first pass. It
                // keeps the order of the city list and drops duplicates, so only a city named
                // exactly like one of the words is found.
                var commonNames = AllCityNamesOfCurrCtry.Intersect(city);
                var trialCityName2 = commonNames.FirstOrDefault();

                if (!string.IsNullOrEmpty(trialCityName2))
                {
                    return trialCityName2;
                }
            }
            catch (Exception e)
            {
            }

            // An empty string means no city could be matched.
            return "";
        }

        /// <summary>
        /// Returns the first known country whose name contains the placemark's country name,
        /// compared case-sensitively. For example, "Spain" matches "Spain". It returns "" when none
        /// matches or when the lookup throws.
        /// </summary>
        string GetClosestCountryName(string CountryByCurrLoc)
        {
            try
            {
                var trialCountryName = FirebaseDBHelper.AllCountriesNames.FirstOrDefault(cn => cn.Contains(CountryByCurrLoc));
                if (!string.IsNullOrEmpty(trialCountryName))
                {
                    return trialCountryName;
                }
            }
            catch (Exception exN)
            {
            }

            return "";
        }

        /// <summary>
        /// After the base call, it subscribes MainPage_ShowModalDialog to the new context's event.
        /// A context that is not a Me throws on the cast result, and the empty catch swallows that.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                (BindingContext as Me).ShowModalDialog += MainPage_ShowModalDialog;
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// The timeline is: wait 1.5 s, then fade and scale to 1 together over 1000 ms. Pause 80
        /// ms, then shake gridMain to -10, 10, -5 and 5 at 40 ms per step (160 ms in all). Finally
        /// reset it, keep the stamp visible for 3 s, and hide it. FadeTo is not awaited, so it runs
        /// alongside the awaited ScaleTo.
        /// </summary>
        private async void DoBewareStampAnimation()
        {
            await Task.Delay(1500);
            imgBewareStamp.FadeTo(1, BewareStampAnimationDuration);
            await imgBewareStamp.ScaleTo(1, BewareStampAnimationDuration);

            await Task.Delay(80);
            uint timeout = 40;
            await gridMain.TranslateTo(-10, 0, timeout);
            await gridMain.TranslateTo(10, 0, timeout);

            await gridMain.TranslateTo(-5, 0, timeout);
            await gridMain.TranslateTo(5, 0, timeout);

            // The last shake step leaves the grid at 5, so it is put back to 0 here.
            gridMain.TranslationX = 0;
            await Task.Delay(3000);
            imgBewareStamp.IsVisible = false;
        }

        /// <summary>
        /// Allows only letters, digits, space and the characters # + ( ) *. Valid text is
        /// upper-cased. Otherwise the last character is dropped, so "AB!" becomes "AB". Setting
        /// Text raises this handler again with the new value.
        /// </summary>
        private void entryAddRemoveEdit_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue == null) { return; }

                bool isMatch = System.Text.RegularExpressions.Regex.IsMatch(e.NewTextValue, @"^[a-zA-Z0-9 #+()*]+$");

                // Empty text fails the regex because it needs at least one character, but this
                // length check leaves it untouched.
                if (e.NewTextValue.Length > 0)
                {
                    (sender as Entry).Text = isMatch ? e.NewTextValue.ToUpperInvariant() : e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void cvSelectCountries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Acts only when the number of selected items changed. MvmME must be loaded.
                if (MvmME != null && e.PreviousSelection.Count != e.CurrentSelection.Count)
                {
                    // Replaces SelectedCountries with a new list instance holding the same items.
                    MvmME.SelectedCountries = new List<object>(MvmME.SelectedCountries);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Acts only on a change in count. It copies the sender's current selection into a new list
        /// on that sender's Person context and raises the change by name.
        /// </summary>
        private void cvSelectCities_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection.Count != e.PreviousSelection.Count)
            {
                try
                {
                    var context = (sender as BindableObject).BindingContext as Person;

                    var lstSelCities = e.CurrentSelection.Select(o => o).ToList<object>();

                    context.SelectedCities = lstSelCities;

                    context.RaisePropChanged("SelectedCities");
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Hiding fades the dialog and its dark background out together. Only the background fade
        /// is awaited, and then input passes through. Showing sets the three texts first and
        /// accepts input only after the fade-in ends.
        /// </summary>
        private async void MainPage_ShowModalDialog(object sender, ShowModalDialogEventArgs e)
        {
            if (e.Hide)
            {
                grdModalDialog.FadeTo(0, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                await grdModalPromptDarkBackground.FadeTo(0, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);

                grdModalDialog.InputTransparent = true;
            }
            else
            {
                lblModalDialogTitle.Text = e.Title;
                lblModalDialogBody.Text = e.Body;
                lblModalDialogButton.Text = e.ButtonText;

                grdModalDialog.FadeTo(1, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                await grdModalPromptDarkBackground.FadeTo(1, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);

                grdModalDialog.InputTransparent = false;
            }
        }

        /// <summary>
        /// Brings the things-I-like panel above its siblings in grdME.
        /// </summary>
        private void ThingsILike_Clicked(object sender, EventArgs e)
        {
            grdME.RaiseChild(grdThingsILike);
        }

        /// <summary>
        /// Brings the attributes panel above its siblings in grdME.
        /// </summary>
        private void MyAttributes_Clicked(object sender, EventArgs e)
        {
            grdME.RaiseChild(grdMyAttributes);
        }

        /// <summary>
        /// Does nothing without an enlarged person. It sends the fixed contact request to that
        /// person's address, and the enlarged view closes only if SendEmail did not throw.
        /// </summary>
        private async void EmailEnlargedPersonButton_Clicked(object sender, EventArgs e)
        {
            var context = (BindingContext as Me);

            if (context.SearchMatchEnlargedPerson == null) { return; }

            try
            {
                await context.SendEmail(Me.ContactRequestEmail_Subject, Me.ContactRequestEmail_Body, new List<string>() { context.SearchMatchEnlargedPerson.Email });

                await ReverseEnlargedSearchMatchAnimation();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Lays the overlay board exactly over the pressed match by copying the match's position
        /// and scale. This must run before EnlargeSearchMatchAnimation because it sets the fields
        /// both animations read.
        /// </summary>
        private void PlaceScaledViewOverPressedSearchMatch(Grid ScaledMatch)
        {
            try
            {
                grdMatchedTagsCloudScaledNow = ScaledMatch;

                (BindingContext as Me).SearchMatchEnlargedPerson = grdMatchedTagsCloudScaledNow.BindingContext as Person;

                // X is the container's left edge plus the scroll view's left edge plus the match's
                // TranslationX.
                grdEnlargedMatchedPersonBoard.TranslationX = abslSearcherMTCUs.Bounds.Left + svPersonsLikeMe.Bounds.Left + grdMatchedTagsCloudScaledNow.TranslationX;

                // show the scaled matched-tags-cloud at the top of the screen, so that it's above the PersonsLikeMe collection view and 
                // above the 'dim' frame that will appear behind the scaled version. 
                // (scrolling of the scroll-view will make it draw it at the top while it's scaled) !!! stopped many hours !!!
                OriginalTranslationY =
                      grdPersonsLikeMe.Bounds.Top
                    + svPersonsLikeMe.Bounds.Top
                    - svPersonsLikeMe.ScrollY 
                    + grdMatchedTagsCloudScaledNow.TranslationY;

                // For example, a grid top of 50, a scroll view top of 20, a ScrollY of 300 and a
                // match TranslationY of 400 give 170.
                grdEnlargedMatchedPersonBoard.TranslationY = OriginalTranslationY;
                grdEnlargedMatchedPersonBoard.Scale = grdMatchedTagsCloudScaledNow.Scale; 

                // Shows the board only once it sits on the match at the same scale.
                grdEnlargedMatchedPersonBoard.Opacity = 1;
            }
            catch(AggregateException aggEx)
            {

            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Four animations start without await and run alongside the awaited move to (0, 100). They
        /// share one duration, so all end together. Afterwards the parts inside the board are found
        /// by name and animated, and input is accepted only at the end, so taps during the
        /// animation are ignored.
        /// </summary>
        async Task EnlargeSearchMatchAnimation()
        {
            try
            {
                grdMatchedTagsCloudScaledNow.FadeTo(0.30, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                grdEnlargedMatchedPersonBoard.ScaleTo(1.00, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                grdModalPromptDarkBackground.FadeTo(1, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                gridMain.FadeTo(0.30, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);

                await grdEnlargedMatchedPersonBoard.TranslateTo(0, 100, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);

                // grdE ... is now placed, animate its internals :
                var grdEnlargedMatchedPerson = grdEnlargedMatchedPersonBoard.Children.First() as Grid;

                // Shrinks the star, e-mail button and rating to a quarter, and fades in the tags
                // container.
                grdEnlargedMatchedPerson.FindByName<VisualElement>("imgStar").ScaleTo(0.25, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                grdEnlargedMatchedPerson.FindByName<VisualElement>("ibtnEmail").ScaleTo(0.25, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                grdEnlargedMatchedPerson.FindByName<VisualElement>("grdRating").ScaleTo(0.25, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                grdEnlargedMatchedPerson.FindByName<VisualElement>("grdPLMTagsCloudInFrameDataTemplateFirstContainer").FadeTo(1, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);

                grdEnlargedMatchedPersonBoard.InputTransparent = false;
                grdModalPromptDarkBackground.InputTransparent = false;
            }
            catch (AggregateException aggEx)
            {

            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Input is blocked first. Everything then animates back in parallel, and only the final
        /// move is awaited, after which SearchMatchEnlargedPerson is cleared. X is recomputed from
        /// the current bounds, while Y uses the stored OriginalTranslationY.
        /// </summary>
        async Task ReverseEnlargedSearchMatchAnimation()
        {
            try
            {
                grdEnlargedMatchedPersonBoard.InputTransparent = true;
                grdModalPromptDarkBackground.InputTransparent = true;

                // The board's first child is taken to be the person grid that holds the named
                // parts.
                var grdEnlargedMatchedPerson = grdEnlargedMatchedPersonBoard.Children.First() as Grid;
                grdEnlargedMatchedPerson.FindByName<VisualElement>("grdPLMTagsCloudInFrameDataTemplateFirstContainer").FadeTo(0, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                grdEnlargedMatchedPerson.FindByName<VisualElement>("imgStar").ScaleTo(1, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                grdEnlargedMatchedPerson.FindByName<VisualElement>("ibtnEmail").ScaleTo(0, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                grdEnlargedMatchedPerson.FindByName<VisualElement>("grdRating").ScaleTo(1, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);

                grdModalPromptDarkBackground.FadeTo(0, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                gridMain.FadeTo(1, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                // de-scaling:

                grdEnlargedMatchedPersonBoard.ScaleTo(grdMatchedTagsCloudScaledNow.Scale, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                // Restore Original MatchesTagsCloud
                grdMatchedTagsCloudScaledNow.FadeTo(1, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                // Restore translation
                grdEnlargedMatchedPersonBoard.FadeTo(0, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);
                await grdEnlargedMatchedPersonBoard.TranslateTo(
                      abslSearcherMTCUs.Bounds.Left
                    + svPersonsLikeMe.Bounds.Left
                    + grdMatchedTagsCloudScaledNow.TranslationX, OriginalTranslationY, EnlargeSearchMatchAnimationDurationMilSec, EnlargeSearchMatchAnimationEasing);

                (BindingContext as Me).SearchMatchEnlargedPerson = null;
            }
            catch (AggregateException aggEx)
            {

            }
            catch (Exception e)
            {

            }
        }

        private void grdPLMBoardFirstInsidePLMDataTemplate_TouchEffect(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Entered:
                    break;
                case TouchActionType.Pressed:
                    break;
                case TouchActionType.Moved:
                    break;
                case TouchActionType.Released:
                    break;
                case TouchActionType.Exited:
                    break;
                case TouchActionType.Cancelled:
                    break;
            }
        }


        /// <summary>
        /// Pressed picks the cell and its label. Moved drags the label by the finger's offset.
        /// Released snaps the label back and may refetch matches. Exited and Cancelled only snap
        /// the label back.
        /// </summary>
        private async void grdMyTagsCloudInFrame_TouchEffect(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Entered:
                    break;
                case TouchActionType.Pressed:

                    try
                    {
                        TouchTrackingStartLocation = args.Location;
                        // This finds the cell under the touch, using the 4-children-per-row
                        // layout. If the touch is not on a cell, the press is ignored and ends the
                        // drag of an earlier press.
                        grdPressedLocation = grdMyTagsCloudInFrame.GetColumnLayout(TouchTrackingStartLocation.X, TouchTrackingStartLocation.Y, NumOfChiledsPerRow);

                        // Clearing the label makes the next Moved and Released do nothing.
                        if (grdPressedLocation == null) { TouchTrackingStartLabel = null; return; }

                        var like = grdPressedLocation.BindingContext as Like;
                        TouchTrackingStartLabel = grdPressedLocation.Children[0] as Label;
                        TouchPressedLocation = args.Location;
                        // The label's translation at press time is the base that later drag
                        // offsets are added to.
                        TouchTrackingStartLabelTranslateXY = new Point(TouchTrackingStartLabel.TranslationX, TouchTrackingStartLabel.TranslationY);

                        if(MvmME != null)
                        {
                            await Device.InvokeOnMainThreadAsync(() =>
                            {
                                // Tells the profile which cell and Like were pressed.
                                MvmME.OnLikeWRatingPress(grdPressedLocation, like);
                            });
                        }
                    }
                    catch (Exception e)
                    {

                    }

                    break;
                case TouchActionType.Moved:

                    // Before the profile loads, a drag does nothing.
                    if (MvmME == null) return;
            
                    // Without that lil? limit it cries... because a Press-Release happened, or a non-related-to-the-stack-label cell had the press.
                    if(TouchTrackingStartLabel != null)
                    {
                        // The label stops following once the absolute sum of its layout X and Y
                        // exceeds 200. These are its layout position, not its translation.
                        if(Math.Abs(TouchTrackingStartLabel.X) + Math.Abs(TouchTrackingStartLabel.Y) > 200)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }

                    var pPlus = new List<Point>() {
                                args.Location.If(d => d.X <= 0, d => new Point(0.01, 0)),
                                args.Location.If(d => d.Y <= 0, d => new Point(0, 0.01)),
                            };

                    // The list above is built with two entries, so this branch runs on every move.
                    // It runs on the main thread.
                    if (pPlus.Count > 0)
                    {
                        await Device.InvokeOnMainThreadAsync(() =>
                        {
                            pPlus.ForEach(p =>
                            {
                                args.Location.Plus(p);
                                grdPressedLocation.GetColumnLayout(args.Location.X, args.Location.Y, NumOfChiledsPerRow);
                            });
                        });
                    }

                    var pMinus = new List<Point>() {
                                args.Location.If(d => d.X >= grdMyTagsCloudInFrame.Bounds.Width, d => new Point(grdMyTagsCloudInFrame.Bounds.Width - 0.01, 0)),
                                args.Location.If(d => d.Y >= grdMyTagsCloudInFrame.Bounds.Height, d => new Point(0, grdMyTagsCloudInFrame.Bounds.Height - 0.01)),
                            };

                    // This list also always has two entries. Unlike the branch above, it runs on
                    // the current thread.
                    if (pMinus.Count > 0)
                    {
                        pMinus.ForEach(p =>
                        {
                            args.Location.Minus(p);
                            grdPressedLocation.GetColumnLayout(args.Location.X, args.Location.Y, NumOfChiledsPerRow);
                        });
                    }

                    // The new translation is the label's start translation plus how far the
                    // finger moved. For example, a start of (10,20), a press at (100,100) and a
                    // current point of (130,90) give (40,10).
                    TouchPressedLocation =
                        new Point(
                        TouchTrackingStartLabelTranslateXY.X + (args.Location.X - TouchTrackingStartLocation.X),
                        TouchTrackingStartLabelTranslateXY.Y + (args.Location.Y - TouchTrackingStartLocation.Y));

                    //***hides the item in the iOS simulator, but shows it in the Android device. Wheeeeee...
                    TouchTrackingStartLabel.TranslationX = TouchPressedLocation.X;
                    // The label moves only by translation. Its layout slot in the grid stays the
                    // same.
                    TouchTrackingStartLabel.TranslationY = TouchPressedLocation.Y;

                    break;
                case TouchActionType.Released:

                    try
                    {
                        // Without a pressed label there is nothing to drop.
                        if (TouchTrackingStartLabel == null)
                        {
                            //just a press probably, on the scroll view or something

                            return;
                        }
                        else
                        {
                            // The chained assignment sets both translations to 0, so the label
                            // snaps back into its cell.
                            TouchTrackingStartLabel.TranslationX =
                            TouchTrackingStartLabel.TranslationY = 0;

                            var likePressed = TouchTrackingStartLabel.BindingContext as Like;
                            // The cell is looked up again at the press start point, not the
                            // release point. A null result ends here after the snap-back.
                            var grdStackLyoParent = grdPressedLocation.GetColumnLayout(TouchTrackingStartLocation.X, TouchTrackingStartLocation.Y, NumOfChiledsPerRow);

                            if (grdStackLyoParent == null) { return; }

                            await Device.InvokeOnMainThreadAsync(async () =>
                            {
                                // After the unpress, both Show mode (when the cell has row
                                // definitions) and Delete mode switch to Select, refetch
                                // any-country matches by country, and then set Show.
                                MvmME.OnLikeWRatingUnpress(grdPressedLocation, likePressed);

                                if (MvmME.CurrentLikesMode == LikeMode.Show)
                                {
                                    if (grdPressedLocation.RowDefinitions.Count > 0)
                                    {
                                        {
                                            MvmME.LikeMode = LikeMode.Select;

                                            //then select and construct a PersonsLikesMe Collection
                                            await MvmME.FetchAndOrgenizePersonsLikeMe(WorkReportSpreadsheetStyle: SortingEnums.WorkReportSpreadsheetStyleEnum.Any,
                                                Locationby: SortingEnums.LocationbyCountryOrByCountryAndCityEnum.Country,
                                                IsAnyCountry: true,
                                                nPersons: FirebaseDBHelper.Instance.npPersons,
                                                refHoldMax: (short)FirebaseDBHelper.Instance.npgsRefHold.Value,
                                                AlsoAllPersonsWLocationFlags: 1);

                                            //then relock to the original 
                                            MvmME.LikeMode = LikeMode.Show;
                                        }
                                    }
                                }
                                else if (MvmME.CurrentLikesMode == LikeMode.Delete)
                                {
                                    MvmME.LikeMode = LikeMode.Select;

                                    //then select and construct a PersonsLikesMe Collection
                                    await MvmME.FetchAndOrgenizePersonsLikeMe(WorkReportSpreadsheetStyle: SortingEnums.WorkReportSpreadsheetStyleEnum.Any,
                                        Locationby: SortingEnums.LocationbyCountryOrByCountryAndCityEnum.Country,
                                        IsAnyCountry: true,
                                        nPersons: FirebaseDBHelper.Instance.npPersons,
                                        refHoldMax: (short)FirebaseDBHelper.Instance.npgsRefHold.Value,
                                        AlsoAllPersonsWLocationFlags: 1);

                                    //then relock to the original 
                                    MvmME.LikeMode = LikeMode.Show;
                                }
                            });

                        // Leaves the handler, so the break below is reached only after an
                        // exception.
                        return;
                    }
                    }
                    catch (AggregateException aggEx)
                    {

                    }
                    catch (Exception e)
                    {

                    }

                    break;
                case TouchActionType.Exited:
                    // Leaving the area only snaps the label back. The pressed cell and start
                    // points stay until the next press.
                    if (TouchTrackingStartLabel != null)
                    {
                        TouchTrackingStartLabel.TranslationX =
                        TouchTrackingStartLabel.TranslationY = 0;
                    }
                    break;
                case TouchActionType.Cancelled:
                    // Same as Exited: the label snaps back and the rest of the press state is
                    // kept.
                    if (TouchTrackingStartLabel != null)
                    {
                        TouchTrackingStartLabel.TranslationX =
                        TouchTrackingStartLabel.TranslationY = 0;
                    }
                    break;
            }
        }
    }
}
