/*
 * Enumerations for person attributes, preferences, rating parameters, tag text layout and like
 * display modes. SortingEnums nests two single-member enumerations. Nothing else is declared here.
 */
using Xamarin.Essentials;
using Xamarin.Forms;


namespace SomeoneLikeMe
{
    public enum RatingEffectingParameters
    {
        Unknown, Power, Interest, Focused, All
    }
    /// <summary>
    /// Person never initializes its Gender field, so a new Person starts as StraightF, the first
    /// member.
    /// </summary>
    public enum Genders
    {
        StraightF, StraightM, GayF, GayM, Trans
    }
    public enum GeneralLooks
    {
        any, Latino, cocasian, afro, asian, dark
    }
    public enum Religions
    {
        Atheist, Cristian, Muslim, Jewish, Buddhist, Hinduist, Any
    }
    public enum KidsOptions
    {
        NO, NOTNOW, ASAP, AlreadyHave
    }
    public enum Diets
    {
        omnivore, vegetarian, vegan
    }
    public enum DecisionMakingTypecasts
    {
        Maximizer, Satisficer
    }
    public enum TagLinebreakAndTextAlignments
    {
        NoWrapSingleLine, WordWrapCentered, CharBreakLeft
    }
    public enum LikeMode
    {
        Show, Select, Delete
    }
    public class SortingEnums
    {
        public enum WorkReportSpreadsheetStyleEnum
        {
            Any
        }
        public enum LocationbyCountryOrByCountryAndCityEnum
        {
            Country
        }
    }
}
