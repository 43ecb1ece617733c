/*
 * Event handlers for the main page that manage three things: tag labels in a cloud grid,
 * search-match tiles in an absolute layout, and country and city selections on the bound view
 * model. Tags are placed by translation, so the hit test and the bounds clamp both read Bounds
 * offset by TranslationX/TranslationY rather than Bounds alone. Each match grid that is added is
 * scaled down and translated into the next tile slot. Tapping a scaled tile opens an enlarged
 * overlay, and the close handler runs the reverse animation.
 */
using Xamarin.Forms;
using System.Linq;
using System;
using System.Collections.Generic;
using Point = Xamarin.Forms.Point;

namespace SomeoneLikeMe
{
    public partial class MainPage : ContentPage
    {
        #region GetLabelByLocation
        /// <summary>
        /// Finds the first child whose translated rectangle contains p. Returns null when nothing
        /// is hit, when the first hit child is not a Label, or when the lookup throws.
        /// </summary>
        Label GetLabelByLocation(Grid grdTagsLabels, Point p)
        {
            try
            {  
                Label tag = grdTagsLabels.Children?.FirstOrDefault(lbl => lbl.Bounds
                    .Offset(lbl.TranslationX, lbl.TranslationY).Contains(p)) as Label;

                return tag;
            }
            catch (Exception )
            {
                return null;
            }
        }
        void Tag_SizeChanged(object sender, EventArgs e)
        {
            KeepTagInsideCloudBounds(sender as Label);
        }
        /// <summary>
        /// Clamps a tag's translation so its translated rectangle stays within its parent's Bounds.
        /// For example, a tag whose right edge is 120 inside a parent whose right edge is 100 has
        /// 20 subtracted from TranslationX. Right overflow is checked before left, and bottom
        /// before top, so only one side per axis is corrected. A null tag or a parent that is not a
        /// View throws, and the exception is swallowed.
        /// </summary>
        void KeepTagInsideCloudBounds(Label tag)
        {
            try
            {
                Rectangle boundOfTagsCloundGrid = (tag.Parent as View).Bounds;
                Rectangle tagArea = tag.Bounds.Offset(tag.TranslationX, tag.TranslationY);

                if (tagArea.Right > boundOfTagsCloundGrid.Right)
                    tag.TranslationX -= tagArea.Right - boundOfTagsCloundGrid.Right;
                else if (tagArea.Left < boundOfTagsCloundGrid.Left)
                    tag.TranslationX += boundOfTagsCloundGrid.Left - tagArea.Left;

                if (tagArea.Bottom > boundOfTagsCloundGrid.Bottom)
                    tag.TranslationY -= tagArea.Bottom - boundOfTagsCloundGrid.Bottom;
                else if (tagArea.Top < boundOfTagsCloundGrid.Top)
                    tag.TranslationY += boundOfTagsCloundGrid.Top - tagArea.Top;
            }
            catch (Exception ) { }
        }
        #endregion GetLabelByLocation

        #region svSearchMatches_ChildAdded
        /// <summary>
        /// Places each added Grid as the next tile in a grid of NumOfChiledsPerRow columns.
        /// Example: layout width 330, Spacing 10, 3 per row, and a request of 200x300 give a tile
        /// width of (330-40)/3 ≈ 96.67, a tile height of 145 and a Scale of about 0.483. With 5
        /// children there are 2 rows, so the layout height becomes 10+2*155 = 320.
        /// </summary>
        void svSearchMatches_ChildAdded(object sender, ElementEventArgs e)
        {
            try
            {
                if (!(e.Element is Grid))
                    return;

                double gridHeightRequest = (e.Element as View).HeightRequest;
                double gridWidthRequest = (e.Element as View).WidthRequest;

                AbsoluteLayout absLayout = sender as AbsoluteLayout;
                double wAbsPLM = absLayout.Width;

                double tileWidth = (wAbsPLM - (Spacing * (NumOfChiledsPerRow + 1))) / NumOfChiledsPerRow;
                double tileHeight = tileWidth * (gridHeightRequest / gridWidthRequest);
                // The count already includes the new child, so it doubles as the new child's
                // 1-based position.
                int childsCount = absLayout.Children.Count();
                double NumOfRows = Math.Ceiling((double)childsCount / NumOfChiledsPerRow);
                Grid grdPLMBoardScaled = e.Element as Grid;
                grdPLMBoardScaled.Scale = tileWidth / gridWidthRequest;
                absLayout.HeightRequest = Spacing + NumOfRows * (tileHeight + Spacing);

                // colIndex holds the position within the row and rowIndex the row number. The 5th
                // child with 3 per row gets colIndex 1 and rowIndex 1.
                int colIndex = (childsCount - 1) % NumOfChiledsPerRow;
                int rowIndex = (childsCount - 1) / NumOfChiledsPerRow;

                double x = Spacing + (colIndex * (tileWidth + Spacing));
                double y = Spacing + (rowIndex * (tileHeight + Spacing));
                grdPLMBoardScaled.TranslationX = x;
                grdPLMBoardScaled.TranslationY = y;
            }
            catch (Exception e1)
            {
                // Layout errors are shown to the user rather than swallowed.
                DisplayAlert("ERROR - AbsoluteLayout_ChildAdded", e1.Message, "ok");
            }
        }
        #endregion svSearchMatches_ChildAdded


        #region TapGestureRecognizer_Tapped
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            return;
        }
        #endregion TapGestureRecognizer_Tapped
        #region Button_Clicked
        void Button_Clicked(object sender, EventArgs e)
        {
            return;
        }
        #endregion Button_Clicked

        #region DebugButton_Clicked
        async void DebugButton_Clicked(object sender, EventArgs e)
        {
        }
        #endregion DebugButton_Clicked
        #region TapGestureRecognizer_Tapped_1
        void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            
        }
        #endregion TapGestureRecognizer_Tapped_1

        #region CloseEnlargedMatchingTagsCloudUser
        /// <summary>
        /// The catch keeps a failed reverse animation from escaping an async void handler.
        /// </summary>
        async void CloseEnlargedMatchingTagsCloudUser(object sender, EventArgs e)
        {
            try
            {
                await ReverseEnlargedSearchMatchAnimation();
                return;
            }
            catch (Exception )
            {
                return;
            }
        }
        #endregion CloseEnlargedMatchingTagsCloudUser

        #region MatchsLikes_Clicked
        void MatchsLikes_Clicked(object sender, EventArgs e)
        {
            // Brings the button's enclosing grid to the top of its parent grid's z-order. This
            // expects the button to sit directly in a Grid that is itself in a Grid; otherwise it
            // throws a NullReferenceException with no catch.
            Grid grdEnlarged = (sender as Button).Parent as Grid;
            (grdEnlarged.Parent as Grid).RaiseChild(grdEnlarged);
        }
        #endregion MatchsLikes_Clicked

        #region MatchsAttributes_Clicked
        void MatchsAttributes_Clicked(object sender, EventArgs e)
        {
            Grid grdEnlarged = (sender as Button).Parent as Grid;
            (grdEnlarged.Parent as Grid).RaiseChild(grdEnlarged);
        }
        #endregion MatchsAttributes_Clicked
        #region grdEnlargedMatchedPersonBoard_ChildAdded
        void grdEnlargedMatchedPersonBoard_ChildAdded(object sender, ElementEventArgs e)
        {
        }
        #endregion grdEnlargedMatchedPersonBoard_ChildAdded
        #region grdPLMBoardFirstInsidePLMDataTemplate_Tapped
        async void grdPLMBoardFirstInsidePLMDataTemplate_Tapped(object sender, EventArgs e)
        {
            Grid clickedGrid = sender as Grid;

            // Only scaled-down tiles start the enlargement, and the overlay is positioned over the
            // tile before it animates. A grid at full scale is ignored.
            if (clickedGrid.Scale < 1.0)
            {
                PlaceScaledViewOverPressedSearchMatch(clickedGrid);
                await EnlargeSearchMatchAnimation();
            }
        }
        #endregion grdPLMBoardFirstInsidePLMDataTemplate_Tapped

        #region ClearAllSelectedCountries_Click
        void ClearAllSelectedCountries_Click(object sender, System.EventArgs e)
        {
            // The list is emptied and then the property is set to a new list instance, so the
            // setter receives a different reference. Cities keep their contents but are also
            // reassigned as a copy.
            MvmME.SelectedCountries.Clear();
            MvmME.SelectedCountries = new List<object>(MvmME.SelectedCountries);
            MvmME.SelectedCities = new List<object>(MvmME.SelectedCities);
            return;
        }
        #endregion ClearAllSelectedCountries_Click
        #region ClearAllSelectedCities_Click
        void ClearAllSelectedCities_Click(object sender, System.EventArgs e)
        {
            MvmME.SelectedCities.Clear();
            // The property is reassigned with a new, empty list instance after clearing, as with
            // the countries.
            MvmME.SelectedCities = new List<object>(MvmME.SelectedCities);
            return;
        }
        #endregion ClearAllSelectedCities_Click
        #region AddCurrLocCountry_Clicked
        void AddCurrLocCountry_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                Me mvm = BindingContext as Me;
                // Unlike the city handler, this adds the country without checking whether it is
                // already selected.
                collvCountries.SelectedItems.Add(mvm.CountryByCurrLoc);
                return;
            }
            catch (Exception )
            {
                return;
            }
        }
        void AddCurrLocCity_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                Me mvm = BindingContext as Me;
                collvCities.SelectedItems.Add(mvm.CityByCurrLoc);

                // The current-location country is added only if it is not already selected, so
                // selecting a city also selects its country without duplicating it.
                if (!collvCountries.SelectedItems.Contains(mvm.CountryByCurrLoc))
                {
                    collvCountries.SelectedItems.Add(mvm.CountryByCurrLoc);
                }
                return;
            }
            catch (Exception )
            {
                return;
            }
        }
        #endregion AddCurrLocCity_Clicked
        void SetTryMyApps()
        {
        }

        /// <summary>
        /// Each click toggles the button's IsTabStop flag.
        /// </summary>
        void SelectCountries_Clicked(object sender, EventArgs e)
        {
            (sender as Button).IsTabStop = !(sender as Button).IsTabStop;
        }
        void SelectCities_Clicked(object sender, EventArgs e)
        {
            (sender as Button).IsTabStop = !(sender as Button).IsTabStop;
        }
    }
}
