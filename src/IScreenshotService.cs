using System.Threading.Tasks;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Extensions;
using static Xamarin.Forms.ImageSource;

using Newtonsoft.Json;
using Xamarin.CommunityToolkit.Converters;

namespace SomeoneLikeMe
{
    public interface IScreenshotService
    {
        /// <summary>
        /// Returns the captured screen as raw bytes; the format is set by each implementation.
        /// </summary>
        Task<byte[]> CaptureAsync();
    }
}
