using System.IO;
using Xunit;

namespace Program.Tests.Droid
{
    public class StartTests
    {
        [Fact]
        public void Device_launches_MainActivity_and_the_app_reaches_its_first_page_with_the_databases_created()
        {
            string storage = Phone.NewStorage();
            string screen = Phone.Run(storage, "");
            Assert.Contains("launching dranonix.Droid.MainActivity", screen);
            Assert.Contains("-- PageInitialSettings", screen);
            Assert.Single(Directory.GetFiles(storage, "es.talsaro.pgamobile.x2.db", SearchOption.AllDirectories));
            Assert.Single(Directory.GetFiles(storage, "es.talsaro.pgamobile.logs.x2.db", SearchOption.AllDirectories));
        }
    }
}
