/*
 * Creates the main page when the app object is built and keeps static screen measurements, display
 * metrics and the current ad's image, name and link for the whole app. These static values start
 * at their defaults and are only filled wherever other code assigns them. The start, sleep and
 * resume handlers are empty, so lifecycle changes need no extra steps here.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
	public partial class App : Application
	{
		public App()
		{
			// Must run before the page is created, so that resources declared in the app's XAML
			// exist when MainPage's bindings look them up.
			InitializeComponent();

			MainPage = new MainPage();
		}
		#region calculations
		public static double ScreenHeightXf { get; set; }
		public static double ScreenWidthXf { get; set; }
		public static Point ScreenWHXF { get; set; }
		public static Point ScreenWHXFRow0and1 { get; set; }
		public static Point ScreenWHXFRows2 { get; set; }
		public static Size MeSize { get; set; }
		public static Size PeopleLikeMeSize { get; set; }
		public static double HalfScreenWidthXf { get; set; }



		public static int ScreenWidthPx { get; set; }
		public static int ScreenHeightPx { get; set; }
		public static Point ScreenWHPx { get; set; }
		public static float Density { get; set; }
		public static float xdpi { get; set; }
		public static float Ydpi { get; set; }



		/// <summary>
		/// Read live from the device on each get rather than cached like the static sizes, and only
		/// reachable through an App instance.
		/// </summary>
		public double ScreenWidth
		{
			get => Device.Info.ScaledScreenSize.Width;
		}

		public static int Debug { get; set; }
		#endregion

		public static ImageSource AdImageSource { get; set; }
		public static string AdName { get; set; }
		public static string AdUrl { get; set; }
		#region technical stuff
		protected override void OnStart()
		{
		}

		protected override void OnSleep()
		{
		}

		protected override void OnResume()
		{
		}
		#endregion
	}
}
