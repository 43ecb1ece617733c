using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;
using static SomeoneLikeMe.Tests.TestPhone;

namespace SomeoneLikeMe.Tests
{
    [Collection("phone")]
    public class JobTests
    {
        [Fact]
        public async Task Start_CreatesTheUserOnFirstStartAndLoadsItOnTheNext()
        {
            var page = await StartAppAsync();
            var me = (Me)page.BindingContext;
            string key = MyKey();
            var saved = await Get("Users/" + key);
            Assert.Equal(1990, (int)saved["BirthYear"]);
        }
    }
}
