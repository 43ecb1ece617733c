/*
 * Drives the app's MainPage on Host.Phone through its own controls and checks both the bound Me
 * model and the stored user in the database. Each test sets up a phone with NewPhone, sometimes
 * with a user's JSON, and starts the app. It then clicks, types, taps or sends touch events
 * through OnMain, and waits with Until and UntilDb for results that come later. Server,
 * FirebaseDBHelper.AllPersons, Console.Out and the location setting are shared statics, so a test
 * that swaps one restores it in a finally block. The "phone" collection keeps xUnit from running
 * these tests in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FirebaseServer;
using MyUserControls;
using Newtonsoft.Json.Linq;
using TouchTracking;
using Xamarin.Forms;
using Xunit;
using static SomeoneLikeMe.Tests.TestPhone;

namespace SomeoneLikeMe.Tests
{
    /// <summary>
    /// One test a job, driven through the page's own controls as a user would.
    /// </summary>
    [Collection("phone")]
    public class JobTests
    {
        /// <summary>
        /// A user of gender 0 with France and Paris selected and two likes, JAZZ at power 90 under
        /// -k1 and CHESS at 180 under -k2. CHESS is the largest power, which the relative-power
        /// check below depends on.
        /// </summary>
        const string LikesParis = "{\"Gender\":0,\"SelectedCountries\":[\"France\"],\"SelectedCities\":[\"Paris\"],"
            + "\"Likes\":{\"-k1\":{\"Name\":\"JAZZ\",\"Power\":90},\"-k2\":{\"Name\":\"CHESS\",\"Power\":180}}}";

        static T Find<T>(Element page, string name) where T : Element => page.FindByName<T>(name);

        /// <summary>
        /// SendClicked through IButtonController raises the button's Clicked and Command as a real
        /// tap would, without any pointer input.
        /// </summary>
        static Task Click(Element page, string button) => OnMain(() => ((IButtonController)Find<Button>(page, button)).SendClicked());

        static Task Type(Element page, string entry, string text) => OnMain(() => Find<Entry>(page, entry).Text = text);

        /// <summary>
        /// Clicks the third child of the number picker's content grid, which these tests use as the
        /// step-up control. One step takes the like power from 90 to 91.
        /// </summary>
        static Task StepUp(Element page, string numPick) => OnMain(() => ((IButtonController)((Grid)Find<cvNumPick>(page, numPick).Content).Children[2]).SendClicked());

        /// <summary>
        /// Fires the first TapGestureRecognizer on the view. First throws if the view has none, so
        /// a missing recognizer fails the test at once.
        /// </summary>
        static Task Tap(View view) => OnMain(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

        [Fact]
        public async Task Start_CreatesTheUserOnFirstStartAndLoadsItOnTheNext()
        {
            // Start is called directly, not through StartAppAsync, so the page can be checked
            // before the user has loaded: it is disabled and at half opacity.
            await NewPhone();
            var page = (MainPage)Host.Phone.Start().MainPage;
            Assert.False(Find<Grid>(page, "gridMain").IsEnabled);
            Assert.Equal(0.5, Find<Grid>(page, "gridMain").Opacity, 3);

            await Until(() => MainPage.IsPostUIBindingContextSet && Find<Grid>(page, "gridMain").IsEnabled);
            Assert.Equal(1.0, Find<Grid>(page, "gridMain").Opacity);
            string key = MyKey();
            // A user created on first start is stored with BirthYear 1990, as the later test for a
            // gone user also finds.
            Assert.Equal(1990, (int)(await Get("Users/" + key))["BirthYear"]);
            // no location setting: no place, and the start goes on
            Assert.Null(((Me)page.BindingContext).CountryByCurrLoc);

            // A like written straight into the database must come back on the next start as one of
            // my likes, carrying its database key.
            await Put("Users/" + key + "/Likes/-k1", "{\"Name\":\"JAZZ\",\"Power\":100}");
            var again = await StartAppAsync();
            var me = (Me)again.BindingContext;
            Assert.Equal(key, MyKey());
            Assert.True(me.Likes["-k1"].IsMyLike);
            Assert.Equal("-k1", me.Likes["-k1"].FirebaseDbKey);

            // the database can't be reached: the start says so, stays disabled and keeps my key
            var users = await Get("Users");
            // The port is kept so that a new server can take the same URL after this one is
            // closed.
            int port = new Uri(Server.Url).Port;
            Server.Dispose();
            // Alerts on Host.Phone are written to standard output, so capturing Console.Out is how
            // the failure message is seen.
            var alerts = new StringWriter();
            var console = Console.Out;
            Console.SetOut(alerts);
            try
            {
                var offline = (MainPage)Host.Phone.Start().MainPage;
                await Until(() => alerts.ToString().Contains("Your profile could not be loaded"));
                Assert.False(Find<Grid>(offline, "gridMain").IsEnabled);
            }
            finally
            {
                Console.SetOut(console);
                // The new server starts empty, so the Users tree read before the shutdown is put
                // back for the tests that follow.
                Server = new RealtimeDatabaseServer(port);
                await Put("Users", users.ToString());
            }
            // The failed start must not replace the kept key.
            Assert.Equal(key, MyKey());
        }

        [Fact]
        public async Task Start_WhenTheKeptUserIsGone_CreatesANewOne()
        {
            string key = await NewPhone("{\"BirthYear\":1980}");
            // Putting null deletes the user, so the kept key now points at nothing.
            await Put("Users/" + key, "null");

            var page = await StartAppAsync();

            Assert.NotEqual(key, MyKey());
            Assert.Equal(1990, (int)(await Get("Users/" + MyKey()))["BirthYear"]);
        }

        [Fact]
        public async Task CurrentLocation_AddsTheCountryAndCityOfTheFix()
        {
            string key = await NewPhone("{\"BirthYear\":1990}");
            // The Geolocation class reads its fix from this setting, here a point in London. It is
            // cleared in finally so that other tests get no fix.
            Environment.SetEnvironmentVariable("SOMEONELIKEME_LOCATION", "51.50,-0.13");
            MainPage page;
            try
            {
                page = await StartAppAsync();
            }
            finally
            {
                Environment.SetEnvironmentVariable("SOMEONELIKEME_LOCATION", null);
            }
            var me = (Me)page.BindingContext;
            // Geocoding gives the nearest place in its table to 51.50,-0.13.
            Assert.Equal("United Kingdom", me.CountryByCurrLoc);
            Assert.Equal("London", me.CityByCurrLoc);

            // Each button adds the current location's place to my selections, and both selections
            // are then saved.
            await Click(page, "btnAddCurrLocCountry");
            await Click(page, "btnAddCurrLocCity");

            Assert.Equal(new object[] { "United Kingdom" }, me.SelectedCountries);
            Assert.Equal(new object[] { "London" }, me.SelectedCities);
            await UntilDb("Users/" + key, u => (string)u["SelectedCountries"]?.FirstOrDefault() == "United Kingdom" && (string)u["SelectedCities"]?.FirstOrDefault() == "London");
        }

        [Fact]
        public async Task Places_SelectingAndClearingIsSavedAndRefetchesTheMatches()
        {
            await NewPhone();
            var page = await StartAppAsync();
            var me = (Me)page.BindingContext;
            string key = MyKey();

            // Items are added through the CollectionView's SelectedItems, as a user's tap would
            // add them.
            await OnMain(() => Find<CollectionView>(page, "collvCountries").SelectedItems.Add("France"));
            await OnMain(() => Find<CollectionView>(page, "collvCountries").SelectedItems.Add("Germany"));
            // The cities offered follow the selected countries: Paris is offered with France, and
            // London is absent because the United Kingdom is not selected.
            Assert.Contains("Paris", me.AllCitiesInSelectedCountries);
            Assert.DoesNotContain("London", me.AllCitiesInSelectedCountries);
            await OnMain(() => Find<CollectionView>(page, "collvCities").SelectedItems.Add("Paris"));
            await OnMain(() => Find<CollectionView>(page, "collvCities").SelectedItems.Add("Berlin"));
            await UntilDb("Users/" + key, u => u["SelectedCountries"]?.Count() == 2 && u["SelectedCities"]?.Count() == 2);
            // With France and Germany, Paris and Berlin selected, three persons match. Once
            // Germany is dropped, two persons match.
            await Until(() => me.NumOfMatchingGenderInCountryAndCity == 3);

            // Berlin drops out with Germany
            await OnMain(() => Find<CollectionView>(page, "collvCountries").SelectedItems.Remove("Germany"));
            // Removing a country also removes its cities from the selection.
            Assert.Equal(new object[] { "Paris" }, me.SelectedCities);
            await UntilDb("Users/" + key, u => u["SelectedCountries"].Values<string>().SequenceEqual(new[] { "France" }) && u["SelectedCities"].Values<string>().SequenceEqual(new[] { "Paris" }));
            await Until(() => me.NumOfMatchingGenderInCountryAndCity == 2);

            // Clearing the countries empties the selected cities too, and the match count falls to
            // 0.
            await Click(page, "btnClearAllSelectedCountries");

            Assert.Empty(me.SelectedCities);
            await UntilDb("Users/" + key, u => !u["SelectedCountries"].Any() && !u["SelectedCities"].Any());
            await Until(() => me.NumOfMatchingGenderInCountryAndCity == 0);

            // the persons could not be read at start: the fetch ends with no matches
            var readAtStart = FirebaseDBHelper.AllPersons;
            // A null AllPersons acts as a failed read at start. It is static and shared, so it is
            // restored in finally.
            FirebaseDBHelper.AllPersons = null;
            try
            {
                await OnMain(() => Find<CollectionView>(page, "collvCountries").SelectedItems.Add("France"));
                await Until(() => !me.IsPLMUIPartIsBusy);
                Assert.Empty(me.MatchingPersonsLikeMe);
            }
            finally
            {
                FirebaseDBHelper.AllPersons = readAtStart;
            }
        }

        [Fact]
        public async Task Attributes_AreSavedInOneBatchAndTheBmiRangeFollows()
        {
            await NewPhone();
            var page = await StartAppAsync();
            var me = (Me)page.BindingContext;
            string key = MyKey();
            // Whatever offMain collects while the test runs must still be empty at the end.
            var offMain = OffMainThread(me);

            // btnGender1 sets StraightM and btnDiet2 sets diet 2. One step on the height picker
            // gives 161, and the BMI range then follows as 27 to 35.
            await Click(page, "btnGender1");
            await Click(page, "btnDiet2");
            await StepUp(page, "cvnpHeight");

            Assert.Equal(Genders.StraightM, me.Gender);
            Assert.Equal(161, me.Height);
            Assert.Equal((27, 35), (me.BmiMin, me.BmiMax));
            // Just after the clicks the stored Gender is still 0, so the saves are not immediate.
            // UntilDb then sees all four values arrive together.
            Assert.Equal(0, (int)(await Get("Users/" + key))["Gender"]);
            await UntilDb("Users/" + key, u => (int)u["Gender"] == 1 && (int)u["Diet"] == 2 && (int)u["Height"] == 161 && (int)u["BmiMax"] == 35);
            // then the matches are fetched again, on the main thread
            await Until(() => me.IsPLMUIPartIsBusy);
            await Until(() => !me.IsPLMUIPartIsBusy);
            Assert.Empty(offMain);
        }

        [Fact]
        public async Task Email_IsSavedAtOnceWithAWarningWhileNotValid()
        {
            string key = await NewPhone(LikesParis);
            var page = await StartAppAsync();
            var errors = Find<StackLayout>(page, "stlCurrentErrorTexts");
            // LikesParis has no Email, so the page starts with "Invalid Email" as its only error.
            Assert.Equal(new[] { "Invalid Email" }, errors.Children.Cast<Label>().Select(l => l.Text));

            // An invalid address shows the warning but is still saved, within three seconds.
            await Type(page, "entryEmail", "not an address");
            Assert.True(Find<Label>(page, "lblEmailWarning").IsVisible);
            await UntilDb("Users/" + key + "/Email", e => (string)e == "not an address", seconds: 3);

            // A valid address hides the warning and clears the error list.
            await Type(page, "entryEmail", "me@example.com");
            Assert.False(Find<Label>(page, "lblEmailWarning").IsVisible);
            Assert.Empty(errors.Children);
            await UntilDb("Users/" + key + "/Email", e => (string)e == "me@example.com", seconds: 3);
        }

        [Fact]
        public async Task Likes_AreAddedRenamedSelectedAndDeleted()
        {
            await NewPhone();
            var page = await StartAppAsync();
            var me = (Me)page.BindingContext;
            string likes = "Users/" + MyKey() + "/Likes";
            var offMain = OffMainThread(me);

            // Typed text is shown upper-cased. New Like is offered because no like has that name
            // yet.
            await Type(page, "entryAddRemoveEdit", "jazz");
            Assert.Equal("JAZZ", Find<Entry>(page, "entryAddRemoveEdit").Text);
            Assert.True(Find<Button>(page, "btnNewLike").IsVisible);
            await Click(page, "btnNewLike");
            await UntilDb(likes, l => l.Values().Select(v => (string)v["Name"]).SequenceEqual(new[] { "JAZZ" }));
            await Until(() => me.SelectedLike?.Name == "JAZZ");
            var cloud = Find<Grid>(page, "grdMyTagsCloudInFrame");
            // The cloud's labels sit in the second child grid of its first child grid.
            await Until(() => ((Grid)((Grid)cloud.Children[0]).Children[1]).Children.OfType<Label>().Any(l => l.Text == "JAZZ"));

            // Typing a different name while JAZZ is selected offers Rename, and renaming keeps a
            // single stored like.
            await Type(page, "entryAddRemoveEdit", "blues");
            Assert.True(Find<Button>(page, "btnRenameLike").IsVisible);
            await Click(page, "btnRenameLike");
            await UntilDb(likes, l => l.Values().Select(v => (string)v["Name"]).SequenceEqual(new[] { "BLUES" }));

            // Adding ROCK selects it. Typing BLUES then selects the existing like, so Delete is
            // offered instead of New.
            await Type(page, "entryAddRemoveEdit", "ROCK");
            await Click(page, "btnNewLike");
            await Until(() => me.SelectedLike?.Name == "ROCK");
            await Type(page, "entryAddRemoveEdit", "BLUES");
            Assert.Equal("BLUES", me.SelectedLike.Name);
            Assert.True(Find<Button>(page, "btnDeleteLike").IsVisible);

            // Delete first opens the modal dialog, and both likes stay stored until its button is
            // tapped.
            await Click(page, "btnDeleteLike");
            await Until(() => Find<Label>(page, "lblModalDialogTitle").Text == "Delete 'Like' ?" && !Find<Grid>(page, "grdModalDialog").InputTransparent);
            await UntilDb(likes, l => l.Count() == 2);
            await Tap(Find<Label>(page, "lblModalDialogButton"));

            await UntilDb(likes, l => l.Values().Select(v => (string)v["Name"]).SequenceEqual(new[] { "ROCK" }));
            await Until(() => me.Likes.Values.Select(l => l.Name).SequenceEqual(new[] { "ROCK" }));
            await Until(() => !me.IsPLMUIPartIsBusy);
            Assert.Empty(offMain);
        }

        [Fact]
        public async Task LikeLook_PowerInterestLayoutAndDragAreSaved()
        {
            string key = await NewPhone(LikesParis);
            var page = await StartAppAsync();
            var me = (Me)page.BindingContext;
            // Typing an existing like's name selects that like.
            await Type(page, "entryAddRemoveEdit", "JAZZ");
            var jazz = me.SelectedLike;
            Assert.Equal("JAZZ", jazz.Name);

            // One step takes JAZZ from 90 to 91. Its relative power is then (91 - 12) / (180 -
            // 12), about 0.4702, with CHESS's 180 as the top.
            await StepUp(page, "cvnpLikePower");
            Assert.Equal(91, jazz.Power);
            Assert.Equal((91d - 12) / (180 - 12), jazz.RelativeToOtherLikesFracPower, 6);
            // The slider's value becomes Interest. The word-wrap button sets WordWrapCentered,
            // which is stored as 1.
            await OnMain(() => Find<Slider>(page, "sldLikeInterest").Value = 0.5);
            await Click(page, "btnLikeWordWrap");
            Assert.Equal(0.5, jazz.Interest);
            Assert.Equal(TagLinebreakAndTextAlignments.WordWrapCentered, jazz.TagLinebreakAndTextAlignment);

            var cloud = Find<Grid>(page, "grdMyTagsCloudInFrame");
            // Single throws unless the cloud has exactly one TouchEffect.
            var effect = cloud.Effects.OfType<TouchEffect>().Single();
            var label = ((Grid)((Grid)cloud.Children[0]).Children[1]).Children.OfType<Label>().First(l => l.Text == "JAZZ");
            Point start = default;
            (double X, double Y) from = default;
            // Pressing at the label's centre, moving by 8,4 and releasing adds 8 and 4 to its
            // translation. From 0,0 this is saved as "8,4".
            await OnMain(() =>
            {
                start = label.Bounds.Center;
                from = (label.TranslationX, label.TranslationY);
                effect.OnTouchAction(cloud, new TouchActionEventArgs(TouchActionType.Pressed, start));
                effect.OnTouchAction(cloud, new TouchActionEventArgs(TouchActionType.Moved, start.Offset(8, 4)));
                effect.OnTouchAction(cloud, new TouchActionEventArgs(TouchActionType.Released, start.Offset(8, 4)));
            });
            Assert.Equal($"{(int)from.X + 8},{(int)from.Y + 4}", jazz.OffsetFromCenterXY);

            await UntilDb("Users/" + key + "/Likes/-k1", l => (int)l["Power"] == 91 && (double)l["Interest"] == 0.5
                && (int)l["TagLinebreakAndTextAlignment"] == 1 && (string)l["OffsetFromCenterXY"] == jazz.OffsetFromCenterXY);
        }

        [Fact]
        public async Task Matches_AreRatedByTheLikesSharedShownAsCardsAndEnlarged()
        {
            await NewPhone(LikesParis);
            var page = await StartAppAsync();
            var me = (Me)page.BindingContext;
            // Two persons match in Paris, listed p1 then p2.
            Assert.Equal(2, me.NumOfMatchingGenderInCountryAndCity);
            Assert.Equal(new[] { "p1@example.com", "p2@example.com" }, me.MatchingPersonsLikeMe.Select(p => p.Email));
            // p1: JAZZ at the top of its powers (1), CHESS half way (0.5); p2: JAZZ at the bottom
            Assert.Equal(new[] { 1.5, 0 }, me.MatchingPersonsLikeMe.Select(p => p.SearchMatchRating));

            var cards = Find<AbsoluteLayout>(page, "abslSearcherMTCUs").Children.Cast<Grid>().ToList();
            Assert.Equal(me.MatchingPersonsLikeMe, cards.Select(c => c.BindingContext));
            // Cards are drawn scaled below 1 until one is enlarged.
            Assert.All(cards, c => Assert.True(c.Scale < 1));

            // Tapping the second card enlarges it: the board reaches scale 1, and the dark
            // background becomes opaque and takes input.
            await Tap(cards[1]);
            var board = Find<Grid>(page, "grdEnlargedMatchedPersonBoard");
            var background = Find<Grid>(page, "grdModalPromptDarkBackground");
            await Until(() => board.Scale == 1 && background.Opacity == 1 && !background.InputTransparent);
            Assert.Same(me.MatchingPersonsLikeMe[1], me.SearchMatchEnlargedPerson);
            var enlarged = (Grid)board.Children.Single();
            var panes = enlarged.FindByName<Grid>("grdPLM");
            // Each pane's button brings that pane to the end of grdPLM's children, which is where
            // Grid draws on top.
            await OnMain(() => ((IButtonController)enlarged.FindByName<Grid>("grdPLMAttr").Children.OfType<Button>().Single()).SendClicked());
            Assert.Equal("grdPLMAttr", panes.Children.Last().StyleId);
            await OnMain(() => ((IButtonController)enlarged.FindByName<Grid>("grdPLMLikes").Children.OfType<Button>().Single()).SendClicked());
            Assert.Equal("grdPLMLikes", panes.Children.Last().StyleId);
            // its places fit their chips
            await OnMain(() =>
            {
                // Measured with no limits, a place chip's label must fit within the chip's height
                // less its vertical padding.
                var chip = enlarged.FindByName<Grid>("grdMatchsAttrControls").Descendants().OfType<Frame>().First(f => (f.Content as Label)?.Text == "France");
                Assert.True(chip.Content.Measure(double.PositiveInfinity, double.PositiveInfinity).Request.Height <= chip.HeightRequest - chip.Padding.VerticalThickness);
            });

            // the persons are shared by every start of the app: star and unstar
            bool starred = me.MatchingPersonsLikeMe[1].IsSearchMatchSelected;
            await Tap(enlarged.FindByName<Image>("imgStar"));
            Assert.NotEqual(starred, me.MatchingPersonsLikeMe[1].IsSearchMatchSelected);
            await Tap(enlarged.FindByName<Image>("imgStar"));
            Assert.Equal(starred, me.MatchingPersonsLikeMe[1].IsSearchMatchSelected);

            // Tapping the dark background closes the board and clears the enlarged person.
            await Tap(background);
            await Until(() => me.SearchMatchEnlargedPerson == null && background.Opacity == 0);
        }

        [Fact]
        public async Task Contact_ComposesTheRequestToTheEnlargedMatchAndToTheStarred()
        {
            await NewPhone(LikesParis);
            var page = await StartAppAsync();
            var me = (Me)page.BindingContext;
            var cards = Find<AbsoluteLayout>(page, "abslSearcherMTCUs").Children.Cast<Grid>().ToList();
            // Email.ComposeAsync prints the message to standard output, so capturing Console.Out
            // collects each composed mail.
            var mail = new StringWriter();
            var console = Console.Out;
            Console.SetOut(mail);
            try
            {
                await Tap(cards[0]);
                await Until(() => Find<Grid>(page, "grdEnlargedMatchedPersonBoard").Scale == 1 && !Find<Grid>(page, "grdModalPromptDarkBackground").InputTransparent);
                var enlarged = (Grid)Find<Grid>(page, "grdEnlargedMatchedPersonBoard").Children.Single();
                // The email button writes to the enlarged person with
                // Me.ContactRequestEmail_Subject and then closes the board.
                await OnMain(() => ((IButtonController)enlarged.FindByName<ImageButton>("ibtnEmail")).SendClicked());
                await Until(() => mail.ToString().Contains("To: p1@example.com"));
                Assert.Contains("Subject: " + Me.ContactRequestEmail_Subject, mail.ToString());
                await Until(() => me.SearchMatchEnlargedPerson == null);

                // Stars every card that is not yet starred, so the mail to all selected matches
                // lists both persons as Bcc.
                foreach (var card in cards.Where(c => !((Person)c.BindingContext).IsSearchMatchSelected))
                    await Tap(card.FindByName<Image>("imgStar"));
                await Click(page, "btnSendEmailToAllSelectedMatches");
                await Until(() => mail.ToString().Contains("Bcc: p1@example.com, p2@example.com"));
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public async Task Tabs_BringTheirPaneToTheFront()
        {
            var page = await AnyPageAsync();
            var me = Find<Grid>(page, "grdME");

            // Each tab button moves its pane to the end of grdME's children, drawing it above the
            // other pane.
            await Click(page, "btnThingsILike");
            Assert.Same(Find<View>(page, "grdThingsILike"), me.Children.Last());
            await Click(page, "btnMyAttributes");
            Assert.Same(Find<View>(page, "grdMyAttributes"), me.Children.Last());
        }
    }
}
