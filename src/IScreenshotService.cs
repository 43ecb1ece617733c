/*
 * Declares one asynchronous capture operation whose result is a byte array for the caller to
 * await.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using static Xamarin.Forms.ImageSource;

using Newtonsoft.Json;

namespace SomeoneLikeMe
{
    public interface IScreenshotService
    {
        Task<byte[]> CaptureAsync();
    }
}
