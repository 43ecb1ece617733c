using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyUserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class cvNumPick : ContentView
    {
        /// <summary>
        /// Value, Min and Max are all two-way, so the bound source gets each step.
        /// </summary>
        public static readonly BindableProperty MinProperty =
            BindableProperty.Create(
            nameof(Min),
            typeof(int),
            typeof(cvNumPick),
            0,
            BindingMode.TwoWay);

        public int Min
        {
            set { SetValue(MinProperty, value); }
            get { return (int)GetValue(MinProperty); }
        }

        public static readonly BindableProperty MaxProperty =
            BindableProperty.Create(
            nameof(Max),
            typeof(int),
            typeof(cvNumPick),
            0,
            BindingMode.TwoWay);

        public int Max
        {
            set { SetValue(MaxProperty, value); }
            get { return (int)GetValue(MaxProperty); }
        }


        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(
            nameof(Value),
            typeof(int),
            typeof(cvNumPick),
            0,
            BindingMode.TwoWay);

        public int Value
        {
            set { SetValue(ValueProperty, value); }
            get { return (int)GetValue(ValueProperty); }
        }

        private System.Threading.Timer tmrPressedChangeValue; //Used to add time interval when value change
        private int TmrPressedChangeValueStepIntervalMilSec = 250; // Time interval when value change
        private int ValueStep;//Save step-value to change

        public cvNumPick()
        {
            InitializeComponent();

            //TIME INTERVAL: Create a timer that change Value by step
            tmrPressedChangeValue = new System.Threading.Timer((o) =>
            {
                //If button down and up again so timer canceled(enddless cycle)
                Device.BeginInvokeOnMainThread(() => ChangeValueByStep());
            }, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        private void ValDown_Pressed(object sender, EventArgs e)
        {
            ValueStep = -1;//On Pressed set step value to -1
            //start the timer for repeatedly change value  when on Pressed
            tmrPressedChangeValue.Change(TmrPressedChangeValueStepIntervalMilSec, TmrPressedChangeValueStepIntervalMilSec);
        }

        private void ValDown_Clicked(object sender, EventArgs e)
        {
            // Clicked fires on release, after Pressed started the timer, so the timer is stopped
            // here first. Otherwise the value would keep stepping after the button is let go.
            tmrPressedChangeValue.Change(Timeout.Infinite, Timeout.Infinite); //stop Timer for contiunue change Value(If exists)
            ValueStep = -1;//On Clicked set step value to -1
            // A quick tap never reaches the first 250 ms tick, so this call gives the single step.
            // A hold gets timer steps plus this one on release.
            ChangeValueByStep(); //Change Value cause that single clicked, and nof pressed
        }

        private void ValUp_Pressed(object sender, EventArgs e)
        {
            ValueStep = 1;//On Pressed set step value to 1
            //start the timer for repeatedly change value  when on Pressed
            tmrPressedChangeValue.Change(TmrPressedChangeValueStepIntervalMilSec, TmrPressedChangeValueStepIntervalMilSec);
        }

        private void ValUp_Clicked(object sender, EventArgs e)
        {
            tmrPressedChangeValue.Change(Timeout.Infinite, Timeout.Infinite);  //stop Timer for contiunue change Value(If exists)
            ValueStep = 1;
            ChangeValueByStep(); //Change Value cause that single clicked, and nof pressed
        }

        /// <summary>
        /// The value moves by one toward the limit and stays put once it reaches it. Min and Max
        /// are not checked against each other, and both default to 0, so neither button moves the
        /// value until a bound is set.
        /// </summary>
        void ChangeValueByStep()
        {
            if (ValueStep > 0)
            {
                if (Value >= Max) return; //Compara Value to define Max
                Value += ValueStep; //Change Value
            }
            else
            {
                if (Value <= Min) return;//Compara Value to define Min
                Value += ValueStep; //Change Value
            }
        }
    }
}
