/*
 * Holds one-way XAML converters that turn profile enums into display text, image names, text
 * layout settings and visibility, and turn bound numbers, points and comma-separated text into
 * layout values. ConvertBack throws everywhere except in the list converter, which turns objects
 * back into strings. MyGender2MatchsGenderText first runs MyGender2MatchsGender and then names the
 * result. CounryName2EachGenderNum reads per-country gender counts held by FirebaseDBHelper. Most
 * converters here cast the bound value directly, so a null value throws instead of reaching a
 * default branch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class DecisionMakingTypecast2ImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns an image name as a string, not an ImageSource, and values other than the two
            // typecasts give "?".
            switch ((DecisionMakingTypecasts)value)
			{
				case DecisionMakingTypecasts.Maximizer:
					return ("Maximizer24");
				case DecisionMakingTypecasts.Satisficer:
					return ("Satisficer24");
				default:
					return ("?");
			}
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    class MatchsDecisionMakingTypecast2MatchsDecisionMakingTypecastText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((DecisionMakingTypecasts)value)
            {
                case DecisionMakingTypecasts.Maximizer:
                    return ("Maximizer");
                case DecisionMakingTypecasts.Satisficer:
                    return ("Satisficer");
                default:
					return ("?");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    class MatchsDiet2MatchsDietText : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			switch ((Diets)value)
			{
				case Diets.omnivore:
					return ("Omnivore");
				case Diets.vegetarian:
					return ("Vegetarian");
				case Diets.vegan:
					return ("Vegan");
				default:
					return ("?");
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	class MatchsKids2MatchsKidsText : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			switch ((KidsOptions)value)
			{
				case KidsOptions.NO:
					return ("NO");
				case KidsOptions.NOTNOW:
					return ("NOTNOW");
				case KidsOptions.ASAP:
					return ("ASAP");
				default:
					return ("?");
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	class MatchsGeneralLook2MatchsGeneralLookText : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			switch ((GeneralLooks)value)
			{
				case GeneralLooks.cocasian:
					return ("European");
				case GeneralLooks.afro:
					return ("Afro");
				case GeneralLooks.asian:
					return ("Asian");
				case GeneralLooks.dark:
					return ("Arab");
				case GeneralLooks.any:
					return ("Any");
				default:
					return ("?");
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	class MatchsGender2MatchsGenderText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Straight and gay variants share the same text, so the label shows only the sex and
            // not the orientation; unmatched values give an empty string.
            switch ((Genders)value)
            {
				case Genders.StraightF:
					return ("Female");
				case Genders.StraightM:
					return ("Male");
				case Genders.GayF:
					return ("Female");
				case Genders.GayM:
					return ("Male");
				case Genders.Trans:
					return ("Female/Male");
				default:
					return ("");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
	class Religion2ReligionText : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// An unlisted value shows "Any", so it reads the same as Religions.Any.
			switch ((Religions)value)
			{
				case Religions.Atheist:
					return ("Atheist");
				case Religions.Cristian:
					return ("Cristian");
				case Religions.Muslim:
					return ("Muslim");
				case Religions.Jewish:
					return ("Jewish");
				case Religions.Buddhist:
					return ("Buddhist");
				case Religions.Hinduist:
					return ("Hinduist");
				case Religions.Any:
					return ("Any");
				default:
					return ("Any");
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	class MyGender2MatchsGenderText : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Maps the user's own gender to the gender they match with, then names that, e.g.
			// StraightF becomes StraightM and shows "Male".
			switch ((Genders) (new MyGender2MatchsGender().Convert(value, targetType, parameter, culture)))
			{
				case Genders.StraightF:
					return ("Female");
				case Genders.StraightM:
					return ("Male");
				case Genders.GayF:
					return ("Female");
				case Genders.GayM:
					return ("Male");
				case Genders.Trans:
					return ("Female/Male");
				default:
					return ("");
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	class MyGender2MatchsGender : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Straight genders swap to the opposite sex, while gay and trans map to themselves.
			switch ((Genders) value)
			{
				case Genders.StraightF:
					return (Genders.StraightM);
				case Genders.StraightM:
					return (Genders.StraightF);
				case Genders.GayF:
					return (Genders.GayF);
				case Genders.GayM:
					return (Genders.GayM);
				case Genders.Trans:
					return (Genders.Trans);
				default:
					// Returns a plain int rather than a Genders value for an unmatched input.
					return (-1);
			}
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	class ScreenBounds2TopBorderPathPoint : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The parameter is "x,y", and each part must be non-empty because its first character
			// is checked.
			string[] s = parameter.ToString().Split(',');
			Point p = (Point)value;
			// A part starting with a sign is an offset from the bound point, otherwise it is an
			// absolute coordinate, e.g. (360,640) with "-20,10" gives (340,10).
			return (new Point(
				(s[0][0] == '-' || s[0][0] == '+')? p.X + double.Parse(s[0]) : double.Parse(s[0]),
				(s[1][0] == '-' || s[1][0] == '+') ? p.Y + double.Parse(s[1]) : double.Parse(s[1])
				));
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	class TagLinebreakAndTextAlignment2HorizontalTextAlignment : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only the centered word-wrap style centers the text, and every other style aligns to
			// the start.
			switch ((TagLinebreakAndTextAlignments)value)
			{
				case TagLinebreakAndTextAlignments.NoWrapSingleLine:
					return (TextAlignment.Start);
				case TagLinebreakAndTextAlignments.WordWrapCentered:
					return (TextAlignment.Center);
				case TagLinebreakAndTextAlignments.CharBreakLeft:
					return (TextAlignment.Start);
				default:
					return (TextAlignment.Start);
			}
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	class TagLinebreakAndTextAlignment2LineBreakMode : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Unlisted styles fall back to no wrapping, matching the single-line style.
			switch ((TagLinebreakAndTextAlignments)value)
			{
				case TagLinebreakAndTextAlignments.NoWrapSingleLine:
					return (LineBreakMode.NoWrap);
				case TagLinebreakAndTextAlignments.WordWrapCentered:
					return (LineBreakMode.WordWrap);
				case TagLinebreakAndTextAlignments.CharBreakLeft:
					return (LineBreakMode.CharacterWrap);
				default:
					return (LineBreakMode.NoWrap);
			}
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	class MyAttributesViews2IsVisibleInParameter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            //value expected to be Genders, Diets, Religions, KidsOptions, CPVPs, DecisionMakingTypecasts, GeneralLooks
            //parameter expected to be "true|true|"
            try
            {
                // The enum's integer value indexes the "|"-separated flags, e.g. "true|false|true"
                // with value 1 gives false.
                return bool.Parse(parameter.ToString().Split(new char[] { '|' })[(int)value]);
            }
            catch (Exception e)
            {
                // An index past the end, a blank segment such as the one after a trailing "|", or
                // a null parameter all end here as not visible.
                return (false);
            }
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	class ListOfStrings2ListOfObjects : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				if (value == null)
					return (new List<object>());
				// A List<string> passes this cast through interface covariance, and a
				// non-enumerable value throws and gets an empty list instead.
				return (new List<object>((IEnumerable<object>)(value)));
			}
			catch (Exception e)
			{
				return (new List<object>());
			}
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// A value that is not a List<object>, or that holds a null item, throws and
				// returns null.
				if (value == null)
					return (null);
				// Converts each item back to text with ToString, into a list of strings.
				return (((List<object>)value).Select(o=>o.ToString()).ToList());
			}
			catch (Exception e)
			{
				return (null);
			}
		}
	}
	/// <summary>
	/// The bound number plus the parameter, e.g. a width of 360 with 50 gives 410.
	/// </summary>
	class Int2IntPlusParam : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Convert.ToInt32 parses a string parameter and rounds a double value to the nearest
			// whole number, with halves going to the even side.
			return System.Convert.ToInt32(value) + System.Convert.ToInt32(parameter);
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	/// <summary>
	/// A card scaled below 1 is a tile, whose inner controls ignore input.
	/// </summary>
	class Scale12InputTransparent : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Needs a boxed double, and any scale below 1, not only 0, counts as a tile.
			return (double)value < 1;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	/// <summary>
	/// A control scaled to 0 is hidden and ignores input.
	/// </summary>
	class Scale2InputTransparent : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only an exact zero counts, so a control still shrinking keeps taking input.
			return (double)value == 0;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	class BirthYear2Age : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Counts calendar years only, so the result is the age reached within the current
			// year, whether or not the birthday has passed yet.
			return DateTime.Now.Year - (int)value;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	/// <summary>
	/// A single-line tag shows one line; the wrapping modes have no limit (-1).
	/// </summary>
	class TagLinebreakAndTextAlignment2LabelMaxLines : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The 1 and -1 are MaxLines values, where -1 lifts the limit for both wrapping styles.
			return (TagLinebreakAndTextAlignments)value == TagLinebreakAndTextAlignments.NoWrapSingleLine ? 1 : -1;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	/// <summary>
	/// "x,y" to the whole number at the parameter's index, e.g. "12,-30" with "1" gives -30.
	/// </summary>
	class CommaSepArgs2IntByParamIndex : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Nothing is caught, so a missing index or a non-numeric part throws to the binding.
			return int.Parse(value.ToString().Split(',')[int.Parse(parameter.ToString())]);
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	/// <summary>
	/// A country's name to its numbers of users of each gender; a country nobody selected shows
	/// nothing.
	/// </summary>
	class CounryName2EachGenderNum : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			PlaceWithNumOfPersonsByGender place = null;
			// The null-conditional gives null when the dictionary is absent, and "!= true" treats
			// that like a missing country.
			if (FirebaseDBHelper.dictNumOfEachGenderInCountry?.TryGetValue(value.ToString(), out place) != true)
				return "";
			// E.g. "F2 M1 GF0 GM0 T0" for two straight women and one straight man.
			return $"F{place.NumOfStraightF} M{place.NumOfStraightM} GF{place.NumOfGayF} GM{place.NumOfGayM} T{place.NumOfTrance}";
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
