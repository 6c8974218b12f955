/*
 * Runs the app's startup initialisation, then replaces the application's main page with a
 * dashboard, an access page or an initial settings page, depending on the status that Init.run
 * returns. OnAppearing and the restart button both call loadFirstPage from background work, and
 * any error is shown as an alert on the main thread. The static _loaded flag lets later
 * appearances skip initialisation and go straight to the dashboard, unless RemoveTokens is set. On
 * the way to the dashboard the page may offer to open the store for a newer version, and it opens
 * a pushed appointment over the dashboard.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.utils;
using es.talsaro.utils.debug;
using Plugin.LatestVersion;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageInit : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by every PageInit instance; it becomes true only after Init.run
        /// returns 1.
        /// </summary>
        private static bool _loaded = false;
        private DTOFirebaseParameters _suscriber;
        public DTOPushParameters PushParamters { get; set; }
        public bool RemoveTokens { get; set; }
        private bool option_PageDashboard;
        /// <summary>
        /// The same instance is handed to Init on every load, so whatever Init records in it
        /// carries over between runs.
        /// </summary>
        private DTOPermissionsParameters PermisssionsStatus = new DTOPermissionsParameters
        {
            Needeed = false,
            PermissionsPromptedInProgress = false,
            AllPermissionsGranted = true
        };

        public PageInit()
        {
            InitializeComponent();
            _suscriber = new DTOFirebaseParameters();
            btRestart.Clicked += BtRestart_Clicked;
            this.option_PageDashboard = false;
        }

        private void BtRestart_Clicked(object sender, EventArgs e)
        {
            // Hidden while the reload runs; Init also receives this button as RestartButton.
            btRestart.IsVisible = false;

            // The async lambda is taken as an Action, so nothing awaits it; the inner try/catch is
            // the only place its errors are handled.
            Task task = new Task(async () =>
            {
                try
                {
                    // Clearing the flag forces full initialisation instead of the shortcut to the
                    // dashboard.
                    _loaded = false;
                    await loadFirstPage();
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
                    });
                }
            });
            task.Start();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            using (Options option = new Options())
            {
                // Read before loading; goToDashboard uses it to pick PageDashboard when true,
                // PageDashboard2 otherwise.
                option_PageDashboard = option.OldPageDashboard;
            }

            // StartNew with an async lambda returns a Task<Task>, so this await only lasts until
            // the lambda reaches its first await; failures are caught inside.
            await Task.Factory.StartNew(async () =>
            {
                try
                {
                    await loadFirstPage();
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error: " + ex.Message, "Cerrar");
                    });
                }
            });
        }

        private async Task promptIfNewUpdateAvailable()
        {
            bool newVersionNeeded = false;

            using (Options option = new Options())
            {
                // The store is only queried when this option is set, and the option is cleared
                // after the attempt, so the check runs once until something sets it again.
                newVersionNeeded = option.CheckUpdateAvailableInStore;
            }

            if (newVersionNeeded)
            {
                try
                {
                    newVersionNeeded = !(await CrossLatestVersion.Current.IsUsingLatestVersion());
                }
                catch (Exception ex)
                {
                    // A failed store query counts as "no update needed" and is only logged.
                    newVersionNeeded = false;
                    await Log.WriteAsync(ETypeLog.Error, "PageInit", "PageInit.promptIfNewUpdateAvailable: " + ex.Message, true);
                }

                using (Options option = new Options())
                {
                    option.CheckUpdateAvailableInStore = false;
                }
            }

            if (newVersionNeeded)
            {
                if (await DisplayAlert("Atención", "¿Desea comprobar si existe alguna actualización?", "Si", "No"))
                {
                    try
                    {
                        // New version available
                        await CrossLatestVersion.Current.OpenAppInStore();
                    }
                    catch (Exception ex)
                    {
                        // These two store-check messages are swallowed; any other failure while
                        // opening the store is rethrown.
                        if (!ex.Message.Equals("Error checking for updates available in the Store.") &&
                            !ex.Message.Contains("Error comparing current app version number with latest."))
                            throw;
                    }
                }
            }
        }

        private async Task goToDashboard()
        {
            // The update prompt is queued on the main thread and not awaited, so switching to the
            // dashboard does not wait for the user's answer.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await promptIfNewUpdateAvailable();
            });

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    aiProgress.IsVisible = false;

                    // Each new NavigationPage gets the Popped handler below, so popped pages that
                    // implement IDisposable are disposed.
                    if (option_PageDashboard)
                    {
                        Application.Current.MainPage = new NavigationPage(new PageDashboard());
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new PageDashboard2());
                    }

                    ((NavigationPage)Application.Current.MainPage).Popped += PageInit_Popped;

                    // A tapped notification opens its work order over the dashboard.
                    if (this.PushParamters != null && this.PushParamters.IDRemote > 0)
                    {
                        openPushedAppointment(this.PushParamters, Application.Current.MainPage.Navigation);
                    }

                    // Cleared so a later trip to the dashboard does not reopen the same
                    // appointment.
                    this.PushParamters = null;
                });
            }
            catch (Exception ex)
            {
                await Log.WriteAsync(ETypeLog.Error, "PageInit", "PageInit.goToDashboard: " + ex.Message, true);
            }
        }

        /// <summary>
        /// async void: the caller continues at once. The appointment is looked up by remote id and
        /// provider, and nothing is pushed when the lookup returns null.
        /// </summary>
        private async void openPushedAppointment(DTOPushParameters push, INavigation navigation)
        {
            DTOAppointment appointment = await new Appointments().getByIdRemote(push.IDRemote, push.UIDprovider);
            if (appointment != null)
            {
                await navigation.PushAsync(new PageAppointment(appointment));
            }
        }

        private void PageInit_Popped(object sender, NavigationEventArgs e)
        {
            if (e.Page is IDisposable)
            {
                ((IDisposable)e.Page).Dispose();
            }
        }

        private async Task loadFirstPage()
        {
            // Si se solicita la eliminación de los tokens, previamente se recarga la página
            if (RemoveTokens)
            {
                // A token removal request always goes through full initialisation, even after a
                // successful earlier load.
                _loaded = false;
            }

            if (_loaded)
            {
                await goToDashboard();
                return;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lInfo.Text = "Iniciando la aplicación...";
                    aiProgress.IsVisible = true;
                });
            }

            // Init gets the page's progress indicator, restart button and label so it can update
            // them while it runs.
            Init init = new Init();
            init.ProgressBar = aiProgress;
            init.RestartButton = btRestart;
            init.TextLabel = lInfo;
            init.PermissionsStatus = PermisssionsStatus;

            // Init is told whether to remove tokens. The page flag is cleared so that a later load
            // does not force reinitialisation again.
            init.RemoveTokens = RemoveTokens;
            RemoveTokens = false;

            // Status 1 leads to the dashboard and marks the page loaded, 0 to the access page, and
            // 2 to initial settings. Any other value leaves the page as it is.
            int status = await init.run(false);

            if (status == 1)
            {
                await goToDashboard();
                // Set after goToDashboard, which only queues the page change on the main thread.
                _loaded = true;
            }
            else if (status == 0)
            {
                _loaded = false;

                Device.BeginInvokeOnMainThread(() =>
                {
                    aiProgress.IsVisible = false;
                    Application.Current.MainPage = new NavigationPage(new PageInitAccess());
                });
            }
            else if (status == 2)
            {
                _loaded = false;

                Device.BeginInvokeOnMainThread(() =>
                {
                    aiProgress.IsVisible = false;
                    Application.Current.MainPage = new NavigationPage(new PageInitialSettings());
                });
            }
        }
    }
}
