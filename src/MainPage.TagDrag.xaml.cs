/*
 * Lets the user drag tag labels around the tag cloud by touch and saves where each one is dropped.
 * Pressed finds the label under the finger, records its translation and raises it above its
 * siblings. Moved shifts it by the distance from the press point and passes it to
 * KeepTagInsideCloudBounds. Released or Exited writes the final translation into the label's Like
 * as an "X,Y" offset and clears the shared tracking fields. DelayedOneOffInitAsync clears the busy
 * flag, starts the stamp animation and reveals gridMain.
 */
using MyUserControls;
using System;
using System.Threading.Tasks;
using TouchTracking;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace SomeoneLikeMe
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {

        /// <summary>
        /// IsPostUIBindingContextSet is set only after gridMain is shown and enabled. An exception
        /// in an earlier step is swallowed, so the flag then stays unset.
        /// </summary>
        async Task DelayedOneOffInitAsync()
        {
            try
            {
                MvmME.IsPLMUIPartIsBusy = false;

                DoBewareStampAnimation();

                gridMain.Opacity = 1.0;
                gridMain.IsEnabled = true;

                // let those below run
                IsPostUIBindingContextSet = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each touch phase has its own try block, so a failure in one phase cannot escape this
        /// async void handler.
        /// </summary>
        async void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            try
            {
                switch (args.Type)
                {
                    case TouchActionType.Pressed:
                        try
                        {
                            // A sender that is not a Grid gives null, which never matches the
                            // cloud grid, so no drag starts. The press point is still recorded.
                            grdPressedLocation = sender as Grid;
                            TouchPressedLocation = new Point(args.Location.X, args.Location.Y);

                            /// when my name likes label pressed, save its original rel location and send to top layer
                            if (grdPressedLocation == grdMyTagsCloudInFrame)
                            {
                                try
                                {
                                    TouchTrackingStartLocation = new Point(args.Location.X, args.Location.Y);

                                    // This expects the pressed grid's first child to be a Grid
                                    // whose second child holds the tag labels. Any other layout
                                    // throws here and the exception is swallowed.
                                    Grid grd = (grdPressedLocation.Children[0] as Grid).Children[1] as Grid;
                                    TouchTrackingStartLabel = GetLabelByLocation(grd, TouchTrackingStartLocation);

                                    if (TouchTrackingStartLabel != null)
                                    {
                                        (BindingContext as Me).AddRemoveEditLikeName = TouchTrackingStartLabel.Text;

                                        // Moved adds its deltas to this saved translation, not to
                                        // zero. For a label at TranslationX 30 pressed at X 100
                                        // and moved to X 140, the new TranslationX is 30 + 40 =
                                        // 70.
                                        TouchTrackingStartLabelTranslateXY = new Point(TouchTrackingStartLabel.TranslationX, TouchTrackingStartLabel.TranslationY);

                                        // move label up to the top view level which is a free area for user to drag for tag cloud 
                                        if (TouchTrackingStartLabel.Parent is Layout lyt)
                                            lyt.RaiseChild(TouchTrackingStartLabel);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;

                    case TouchActionType.Moved:
                        try
                        {
                            if (TouchTrackingStartLabel != null)
                            {
                                // Deltas are measured from the press point rather than from the
                                // previous event, so small errors do not build up over many moves.
                                var deltaX = args.Location.X - TouchTrackingStartLocation.X;
                                var deltaY = args.Location.Y - TouchTrackingStartLocation.Y;

                                TouchTrackingStartLabel.TranslationX = TouchTrackingStartLabelTranslateXY.X + deltaX;
                                TouchTrackingStartLabel.TranslationY = TouchTrackingStartLabelTranslateXY.Y + deltaY;

                                KeepTagInsideCloudBounds(TouchTrackingStartLabel);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;

                    case TouchActionType.Released:
                    // A finger leaving the area ends the drag just like lifting it.
                    case TouchActionType.Exited:
                        // The offset is stored as truncated integers. For example, TranslationX
                        // 70.6 and TranslationY -12.3 are stored as "70,-12".
                        try
                        {
                            /// at end keep the label in original grd container, but set new rel offset // so it is where dropped by user
                            if (TouchTrackingStartLabel != null)
                            {
                                (TouchTrackingStartLabel.BindingContext as Like).OffsetFromCenterXY =
                                    ((int)TouchTrackingStartLabel.TranslationX).ToString() + "," + ((int)TouchTrackingStartLabel.TranslationY).ToString();
                            }
                            // Clearing the label here makes later Moved events do nothing until
                            // the next press on the tag cloud.
                            TouchTrackingStartLabel = null;
                            TouchTrackingStartLocation = Point.Zero;
                        }
                        catch (Exception)
                        {
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
