using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using Microsoft.Data.Sqlite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Program.Tests.App
{
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    /// <summary>
    /// Forms without a device: the app's storage is a temporary folder and the database is built once.
    /// </summary>
    public class AppFixture : IDisposable
    {
        readonly TempFileHelper files;

        public AppFixture()
        {
            try { _ = Device.PlatformServices; } catch (InvalidOperationException) { Device.PlatformServices = new HeadlessPlatform(); }
            if (DependencyService.Get<IFileHelper>() == null) DependencyService.RegisterSingleton<IFileHelper>(files = new TempFileHelper());
            using (var db = new DataBase(true)) db.generateStructure().Wait();
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            if (files != null) try { Directory.Delete(files.getDataStoragePath(), true); } catch (IOException) { }
        }

        /// <summary>Waits until the condition holds (background sends), at most ten seconds.</summary>
        internal static async Task<bool> Eventually(Func<Task<bool>> condition)
        {
            for (int i = 0; i < 100; i++) { if (await condition()) return true; await Task.Delay(100); }
            return false;
        }
    }

    class TempFileHelper : IFileHelper
    {
        readonly string root = Directory.CreateTempSubdirectory("app").FullName;
        public string getDataStoragePath() => root;
        public string getDataBudgetStoragePath() => System.IO.Path.Combine(root, "budgets");
    }

    class HeadlessPlatform : IPlatformServices
    {
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public void BeginInvokeOnMainThread(Action action) => action();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public void StartTimer(TimeSpan interval, Func<bool> callback) { }
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) { }
        public void QuitApplication() { }
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }
}
