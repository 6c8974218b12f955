// Stands in for the DBConnector of src/dranonix/App.xaml.cs while the pages are left out of the
// build; delete this file when App.xaml(.cs) is compiled.
namespace dranonix
{
    public partial class App : Xamarin.Forms.Application
    {
        public static es.talsaro.utils.dataaccess.IDBConnector DBConnector = null;
    }
}
