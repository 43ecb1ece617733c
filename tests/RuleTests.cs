/*
 * Checks the app's matching and display rules against the shared phone fixture: who a person is
 * matched with, the closest country and city, the like-name entry, BMI bounds, profile error
 * texts, the like buttons, the page's converters and the number picker. All tests are in the
 * "phone" collection, so they share one database and the last started page from TestPhone, and
 * they run one at a time. Matching tests swap the helper's static person list for hand-built
 * persons and restore it afterwards. The own-record test instead starts a new app whose
 * preferences point at a user already in the database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MyUserControls;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using static SomeoneLikeMe.Tests.TestPhone;

namespace SomeoneLikeMe.Tests
{
    /// <summary>
    /// The rules the jobs rest on.
    /// </summary>
    [Collection("phone")]
    public class RuleTests
    {
        /// <summary>
        /// Builds a person with one country and one city, defaulting to France and Paris, so a test
        /// only spells out what differs.
        /// </summary>
        static Person InParis(Genders gender, string country = "France", string city = "Paris")
        {
            return new Person { Gender = gender, SelectedCountries = new List<object> { country }, SelectedCities = new List<object> { city } };
        }

        /// <summary>
        /// Runs the app's matching for me against exactly the given persons instead of those read
        /// from the database.
        /// </summary>
        static async Task<List<Person>> PersonsLike(Person me, params Person[] persons)
        {
            // Makes sure the app has started before the list is swapped, so the swap happens after
            // its start.
            await AnyPageAsync();
            // Kept so the finally block can put back the persons read at start, which later tests
            // such as the converter counts rely on.
            var readAtStart = FirebaseDBHelper.AllPersons;
            FirebaseDBHelper.AllPersons = persons.ToList();
            try
            {
                return await FirebaseDBHelper.Instance.GetPersonsLikeMe2(me);
            }
            finally
            {
                FirebaseDBHelper.AllPersons = readAtStart;
            }
        }

        [Fact]
        public async Task PersonsLikeMe_ShareACountryAndACityAndHaveTheMatchingGender()
        {
            var man = InParis(Genders.StraightM);
            var lowerCase = InParis(Genders.StraightM, "france", "paris");
            var otherCountry = InParis(Genders.StraightM, "Germany", "Berlin");
            var otherCity = InParis(Genders.StraightM, "France", "Lyon");
            var woman = InParis(Genders.StraightF);
            var gayMan = InParis(Genders.GayM);
            var persons = new[] { man, lowerCase, otherCountry, otherCity, woman, gayMan };

            // A straight woman gets only straight men in France and Paris, and "france"/"paris"
            // still match, so the comparison ignores case.
            Assert.Equal(new[] { man, lowerCase }, await PersonsLike(InParis(Genders.StraightF), persons));
            Assert.Equal(new[] { woman }, await PersonsLike(InParis(Genders.StraightM), persons));
            Assert.Equal(new[] { gayMan }, await PersonsLike(InParis(Genders.GayM), persons));
            // No one listed has a gender matching a gay woman, so the result is empty.
            Assert.Empty(await PersonsLike(InParis(Genders.GayF), persons));
            // A person with no selected city matches no one, even though everyone else is in
            // Paris.
            var noCity = InParis(Genders.StraightF);
            noCity.SelectedCities = new List<object>();
            Assert.Empty(await PersonsLike(noCity, persons));
        }

        [Fact]
        public async Task PersonsLikeMe_AreThoseOfMyLifestyleElseAllInMyPlaces()
        {
            // Only Height and Weight are set here, so Diet keeps the default of a new Person.
            var me = InParis(Genders.StraightF);
            (me.Height, me.Weight) = (170, 65);
            var alike = InParis(Genders.StraightM);
            (alike.Height, alike.Weight) = (180, 75);
            var vegan = InParis(Genders.StraightM);
            (vegan.Height, vegan.Weight, vegan.Diet) = (180, 75, Diets.vegan);
            var tooTall = InParis(Genders.StraightM);
            (tooTall.Height, tooTall.Weight) = (200, 90);

            // When someone fits my lifestyle, only they are returned: vegan differs in diet, and
            // tooTall at 200 cm and 90 kg falls outside the range.
            Assert.Equal(new[] { alike }, await PersonsLike(me, alike, vegan, tooTall));
            // Without anyone alike, everyone of the matching gender in my country and city is
            // returned, in the given order.
            Assert.Equal(new[] { vegan, tooTall }, await PersonsLike(me, vegan, tooTall));
        }

        [Fact]
        public async Task PersonsLikeMe_LeaveOutMyOwnRecord()
        {
            // Starts with an empty preferences file, which the next steps fill in by hand.
            await NewPhone();
            string key = ((JObject)await Get("Users")).Properties().Single(u => (string)u.Value["Email"] == "me@example.il").Name;
            // Points the preferences at that key, so the app loads the existing user as its own
            // profile.
            File.WriteAllText(Environment.GetEnvironmentVariable("SOMEONELIKEME_PREFERENCES"), "MyFirebaseDBUid=" + key);

            var me = (Me)(await StartAppAsync()).BindingContext;

            // Both seeded gay men in Haifa would match each other, so only gm is expected and the
            // own record is left out.
            Assert.Equal(new[] { "gm@example.il" }, me.MatchingPersonsLikeMe.Select(p => p.Email));
        }

        [Fact]
        public async Task ClosestPlace_IsFoundByLocalityElseByAdminArea()
        {
            var page = await AnyPageAsync();
            // Calls the page's non-public instance methods by name through reflection and casts
            // their result to string.
            string Call(string method, params object[] args) =>
                (string)typeof(MainPage).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, args);

            Assert.Equal("United Kingdom", Call("GetClosestCountryName", "United Kingdom"));
            // An unknown country gives an empty string rather than null.
            Assert.Equal("", Call("GetClosestCountryName", "Atlantis"));
            // The locality "paris" gives the city name "Paris".
            Assert.Equal("Paris", Call("GetClosestCityName", "France", "paris", "Ile-de-France"));
            // When the locality "Westminster" is not a city, the admin area "Greater London" gives
            // "London".
            Assert.Equal("London", Call("GetClosestCityName", "United Kingdom", "Westminster", "Greater London"));
            // A city is only found within the given country: Paris is not looked up under Germany.
            Assert.Equal("", Call("GetClosestCityName", "Germany", "Paris", "Ile-de-France"));
            // With a null locality, no city is found even though the admin area reads "Paris".
            Assert.Equal("", Call("GetClosestCityName", "France", null, "Paris"));
        }

        [Fact]
        public async Task LikeName_KeepsLettersDigitsAndSomeSignsUpperCased()
        {
            // The entry is read back after each set, so the check sees the text as the entry keeps
            // it.
            var entry = (await AnyPageAsync()).FindByName<Entry>("entryAddRemoveEdit");
            string Typed(string text)
            {
                entry.Text = text;
                return entry.Text;
            }

            // Setting the entry's text changes a view, so it runs on the main thread.
            await OnMain(() =>
            {
                // Lower case is raised, and +, (, ), *, # and spaces stay.
                Assert.Equal("C++ (X)*#9", Typed("c++ (x)*#9"));
                Assert.Equal("AB", Typed("AB$"));
                // é is dropped while the space before it stays, giving "AB ".
                Assert.Equal("AB ", Typed("ab é"));
            });
        }

        [Fact]
        public void BmiRange_FollowsHeightItsToleranceAndWeight()
        {
            // A tolerance of 10 makes heights from 160 to 180 cm the bounds, and the taller bound
            // gives the lower BMI.
            var person = new Person { Height = 170, HeightTolerance = 10, Weight = 72 };

            // 72 / 1.8², 72 / 1.6² truncated; 72 / 1.7² = 24.9 rounded
            Assert.Equal((22, 28, 25), (person.BmiMin, person.BmiMax, person.Bmi));
        }

        [Fact]
        public void CurrentErrorTexts_ListAMissingEmailCountriesAndCitiesOnceAndWhileMissing()
        {
            // The static flag is cleared for this test and restored in finally, so the shared page
            // and other tests see it as before.
            bool bound = MainPage.IsPostUIBindingContextSet;
            MainPage.IsPostUIBindingContextSet = false;
            try
            {
                var me = new Me();
                me.Email = "";
                me.SelectedCountries = new List<object>();
                me.ReEvaluateCurrentErrorTexts();

                // The texts follow the order of the checks: email, then countries, then cities.
                Assert.Equal(new[] { "Invalid Email", "No Selected Countries", "No Selected Cities" }, me.CurrentErrorTexts);

                me.Email = "me@example.com";
                me.SelectedCountries = new List<object> { "France" };
                me.SelectedCities = new List<object> { "Paris" };
                // Setting the properties updates the list without another
                // ReEvaluateCurrentErrorTexts call.
                Assert.Empty(me.CurrentErrorTexts);
                // Paris drops out with France
                me.SelectedCountries = new List<object> { "Germany" };
                Assert.Equal(new[] { "No Selected Cities" }, me.CurrentErrorTexts);
                me.Email = "";
                // A newly missing value is added after the texts already listed, and none is
                // listed twice.
                Assert.Equal(new[] { "No Selected Cities", "Invalid Email" }, me.CurrentErrorTexts);
            }
            finally
            {
                MainPage.IsPostUIBindingContextSet = bound;
            }
        }

        [Fact]
        public async Task LikeButtons_ShowNewForAnUnknownNameAndRenameOrDeleteForTheSelected()
        {
            var visible = (IMultiValueConverter)(await AnyPageAsync()).Resources["EntryText_SelLikeName2IsVisible"];
            // The button name goes in as the converter parameter, and the values are the entry
            // text and the selected like name.
            bool Shown(string button, string entryText, string selectedName) =>
                (bool)visible.Convert(new object[] { entryText, selectedName }, typeof(bool), button, CultureInfo.InvariantCulture);

            // "new" shows only for a non-empty text that differs from the selection; "upd" needs a
            // selection and a different text; "del" needs the text to equal the selection.
            Assert.True(Shown("new", "ROCK", null));
            Assert.False(Shown("new", "ROCK", "ROCK"));
            Assert.False(Shown("new", "", "ROCK"));
            Assert.True(Shown("upd", "BLUES", "ROCK"));
            Assert.False(Shown("upd", "BLUES", null));
            Assert.False(Shown("upd", "ROCK", "ROCK"));
            Assert.True(Shown("del", "ROCK", "ROCK"));
            Assert.False(Shown("del", "BLUES", "ROCK"));
        }

        [Fact]
        public async Task Converters_TurnTheBoundValuesIntoWhatThePageShows()
        {
            var resources = (await AnyPageAsync()).Resources;
            object Convert(string key, object value, object parameter = null) =>
                ((IValueConverter)resources[key]).Convert(value, typeof(object), parameter, CultureInfo.InvariantCulture);

            // The parameter is a zero-based index into the comma-separated list: index 1 of
            // "12,-30" is -30.
            Assert.Equal(-30, Convert("CommaSepArgs2IntByParamIndex", "12,-30", "1"));
            Assert.Equal(12, Convert("CommaSepArgs2IntByParamIndex", "12,-30", "0"));
            Assert.Equal(1, Convert("TagLinebreakAndTextAlignment2LabelMaxLines", TagLinebreakAndTextAlignments.NoWrapSingleLine));
            // -1 leaves the label without a line limit, while a single line gives 1.
            Assert.Equal(-1, Convert("TagLinebreakAndTextAlignment2LabelMaxLines", TagLinebreakAndTextAlignments.WordWrapCentered));
            // A double value plus a double parameter comes back as an int: 360 + 50 = 410.
            Assert.Equal(410, Convert("Int2IntPlusParam", 360d, 50d));
            // The age is the current year minus the birth year, so the expected value is taken
            // from the clock too.
            Assert.Equal(DateTime.Now.Year - 1990, Convert("BirthYear2Age", 1990));
            Assert.Equal(true, Convert("Scale12InputTransparent", 0.25));
            Assert.Equal(false, Convert("Scale12InputTransparent", 1d));
            Assert.Equal(true, Convert("Scale2InputTransparent", 0d));
            Assert.Equal(false, Convert("Scale2InputTransparent", 0.25));
            Assert.Equal(true, Convert("NotValidEmail2IsVisible", "not an address"));
            Assert.Equal(false, Convert("NotValidEmail2IsVisible", "me@example.com"));
            // the persons read at start: two men in France and Paris, one in Germany
            Assert.Equal("F0 M2 GF0 GM0 T0", Convert("CounryName2EachGenderNum", "France"));
            Assert.Equal("", Convert("CounryName2EachGenderNum", "Italy"));
            // Parameter "0" counts users of a country and "1" users of a city, and the count goes
            // in braces.
            Assert.Equal("France{2}", Convert("CoutntryOrCity2TextWithNumOfNomOfUsers", "France", "0"));
            Assert.Equal("Berlin{1}", Convert("CoutntryOrCity2TextWithNumOfNomOfUsers", "Berlin", "1"));
            // A place with no users is given back without a count.
            Assert.Equal("Italy", Convert("CoutntryOrCity2TextWithNumOfNomOfUsers", "Italy", "0"));
            // 81 / 1.8² = 25.0, which is shown with its category.
            Assert.Equal("25 (Overweight)", ((IMultiValueConverter)resources["HeightWeight2Bmi"]).Convert(new object[] { 180, 81 }, typeof(string), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public async Task NumPick_StepsByOneAndStopsAtMinAndMax()
        {
            await AnyPageAsync();
            await OnMain(() =>
            {
                // Creating the control builds views, so it runs on the main thread; Value starts
                // at Max.
                var pick = new cvNumPick { Min = 1, Max = 3, Value = 3 };
                // The grid's first child steps down and its third steps up.
                var down = (IButtonController)((Grid)pick.Content).Children[0];
                var up = (IButtonController)((Grid)pick.Content).Children[2];

                // Stepping up at Max leaves the value at 3.
                up.SendClicked();
                Assert.Equal(3, pick.Value);
                down.SendClicked();
                down.SendClicked();
                Assert.Equal(1, pick.Value);
                // Stepping down at Min leaves the value at 1.
                down.SendClicked();
                Assert.Equal(1, pick.Value);
                up.SendClicked();
                Assert.Equal(2, pick.Value);
            });
        }
    }
}
