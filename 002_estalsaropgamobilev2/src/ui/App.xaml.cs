/*
 * Shows a settings page where each row is a switch bound to a DTOItem whose SwitchName identifies
 * one persisted Options flag. On construction, LoadSettings reads the current flag values into an
 * observable collection that feeds the list. Then _loaded is set so that later switch events are
 * treated as user changes. SettingChangeSwitch maps each toggled row back to its Options property
 * by name, and some flags also take immediate effect or reach the server. When the page
 * disappears, the final switch states are written to the debug log.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.utils.debug;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageSettings : ContentPage
    {
        // variable para evitar los eventos inoportunos....
        private bool _loaded;
        /// <summary>
        /// Holds the rows bound to lvSettings; SendLogs reads it to report the final switch states,
        /// and it stays null only if the page never reaches LoadSettings.
        /// </summary>
        private ObservableCollection<DTOItem> ocdtos;

        public PageSettings()
        {
            InitializeComponent();
            // Cleared before LoadSettings because building the rows can raise switch events that
            // must not reach the server.
            this._loaded = false;
            this.LoadSettings();

            // Subscribed in code after the settings are loaded; the handler removes every toolbar
            // item, including this one, when it runs.
            this.tiDownloadDataProvider.Clicked += this.BtDownloadDataProvider_Clicked;
        }

        /// <summary>
        /// Se cargan los datos de configuración...
        /// </summary>
        private void LoadSettings()
        {
            // Any failure while reading Options or building rows is swallowed, so the page can
            // show a partial or empty list but still marks itself as loaded.
            try
            {
                this.ocdtos = new ObservableCollection<DTOItem>();
                // Options is disposed at the end of this block; every row copies its flag value
                // first, so nothing here keeps the instance alive.
                using (Options options = new Options())
                {
                    // modo agrupado....
                    ocdtos.Add(new DTOItem() { SwitchName = "swOptionVisualizationMode", HeadText = "Activar modo agrupado", DescriptionText = "Al activar esta opción solo se mostraran los mensajes de texto y ubicación, el resto quedarán ocultos en sus respectivas opciones. Si lo deja desactivado, se mostrará todo el contenido en la cita.", SwitchToogled = options.ActiveGroupAppointment });
                    // Each SwitchName is the key that SettingChangeSwitch matches in its switch
                    // statement, so renaming it here without changing it there stops the flag from
                    // being saved.
                    ocdtos.Add(new DTOItem() { SwitchName = "swOptionEnableSignatureEmploy", HeadText = "Activar la firma del reparador", DescriptionText = "Al activar esta opción se permite al reparador insertar su firma antes de finalizar la cita si así lo necesitase.", SwitchToogled = options.EnableSignatureEmploy });
                    ocdtos.Add(new DTOItem() { SwitchName = "swOptionEnableSignatureClient", HeadText = "Activar la firma del cliente", DescriptionText = "Al activar esta opción antes de finalizar completamente la cita se solicitará la firma del cliente.", SwitchToogled = options.EnableSignatureClient });
                    ocdtos.Add(new DTOItem() { SwitchName = "swOptionSeeNoticeNumber", HeadText = "Activar número de aviso en histórico de partes", DescriptionText = "Al activar esta opción se mostrará en el histórico de partes el número de aviso justo debajo de la dirección.", SwitchToogled = options.SeeNoticeNumber });
                    // The budget row is left out on WPF, so that platform can never change
                    // BudgetActivate from this page.
                    if (Device.RuntimePlatform != Device.WPF)
                    {
                        ocdtos.Add(new DTOItem() { SwitchName = "swActivateBudget", HeadText = "Activar presupuestos", DescriptionText = "Al activar esta opción la aplicación permite realizar presupuestos dentro de los partes de trabajo.", SwitchToogled = options.BudgetActivate });
                    }
                    ocdtos.Add(new DTOItem() { SwitchName = "swSyncInBackground", HeadText = "Activar sincronización en segundo plano", DescriptionText = "Al activar esta opción la aplicación enviará los mensajes pendientes aunque no este en PRIMER PLANO.", SwitchToogled = options.SyncInBackground });
                    ocdtos.Add(new DTOItem() { SwitchName = "swNotFetchInForegroundWhenSync", HeadText = "Solo descargar el listado de partes", DescriptionText = "Al activar esa opción solo se descargarán los datos más básicos de los partes, el resto se descargará en tareas en segundo plano o al entrar al parte", SwitchToogled = options.NotFetchInForegroundWhenSync });
                    ocdtos.Add(new DTOItem() { SwitchName = "swNotPerformAutomaticSync", HeadText = "No realizar sincronización automática", DescriptionText = "Al activar esta opción no se realizará una sincronización automática cada 30 minutos.", SwitchToogled = options.NotPerformAutomaticSync });
                    ocdtos.Add(new DTOItem() { SwitchName = "swSendVerboseLogs", HeadText = "Enviar logs de utilización", DescriptionText = "Envia todos los logs generados de tipo VERBOSE, se debe activar este parámetro solo si el SAT se lo indica ya que pueda ralentizar la conexión a internet.", SwitchToogled = options.SendVerboseLogs });
                    ocdtos.Add(new DTOItem() { SwitchName = "swSendDebugLogs", HeadText = "Enviar logs de depuración", DescriptionText = "Envia todos los logs generados de tipo DEBUG, se debe activar este parámetro solo si el SAT se lo indica ya que pueda ralentizar la conexión a internet. (SE REQUIERE REINICIAR LA APP)", SwitchToogled = options.SendDebugLogs });
                    ocdtos.Add(new DTOItem() { SwitchName = "swShowWorkordersTodayByDefault", HeadText = "Mostrar partes para hoy por defecto", DescriptionText = "Cuando se carga el listado de partes se muestran los partes para hoy por defecto", SwitchToogled = options.ShowTodayWorkordersByDefault });
                    ocdtos.Add(new DTOItem() { SwitchName = "swUseLicenseTesting", HeadText = "Usar el API test de Talsaro", DescriptionText = "Utiliza el API test de Talsaro. Utilice esta opción solo en caso de que algún agente del SAT se lo pida", SwitchToogled = options.UseTestingLicense });
                    ocdtos.Add(new DTOItem() { SwitchName = "swKeepDisplayOn", HeadText = "Mantener la pantalla siempre activa", DescriptionText = "Fuerza al dispositivo a no entrar en modo bloqueo mientras la aplicación esta siendo utilizada", SwitchToogled = options.KeepScreenOn });
                    ocdtos.Add(new DTOItem() { SwitchName = "swNoPromptUpdateWorkorder", HeadText = "No preguntar sobre actualizar la información del parte", DescriptionText = "Al entrar a un parte no pregunta si se desea actualizar la información a no ser que haya recibido información nueva", SwitchToogled = options.NoPromptUpdateWorkorder });
                    ocdtos.Add(new DTOItem() { SwitchName = "swNotStoreLogs", HeadText = "No guardar logs en el almacenamiento local", DescriptionText = "Si el parámetro está activo se dejará de almacenar los logs de la aplicación en el dispositivo local, este parámetro se recomienda activar el terminales con poca potencia donde el guardado de dicha información pueda afectar en el rendimiento de la aplicación.", SwitchToogled = options.NotStoreLogs });
                    ocdtos.Add(new DTOItem() { SwitchName = "swCheckChangeAppointmentInRemote", HeadText = "Comprobar si la fecha de cita de los partes ha cambiado", DescriptionText = "Comprueba si la fecha de cita de los partes remotos es diferente de la cita almacenada en el dispositivo, en ese caso, actualiza la información de la cita. Activar esta opción es recomendada si el dispositivo tiene problemas para recibir notificaciones.", SwitchToogled = options.CheckAppointmentChangesInRemote });
                    ocdtos.Add(new DTOItem() { SwitchName = "swEnhancedTelemetryFetchAndFill", HeadText = "Enviar mas datos de telemetria al realizar sincronización", DescriptionText = "Si el parámetro esta activo enviará datos mas específicos de telemetria al realizar una sincronización. Active este parámetro solo si el SAT se lo indica.", SwitchToogled = options.EnhancedTelemetryInFetchAndFill });
                    ocdtos.Add(new DTOItem() { SwitchName = "swNotShowMapInCheckinPage", HeadText = "No mostrar el mapa en la pantalla de envio de CHECKIN", DescriptionText = "No se mostrará el mapa en la ventana de envio de CHECKIN para agilizar el proceso.", SwitchToogled = options.NotShowMapsInCheckinPage });
                }
                // The list is assigned only once the collection is complete, so it receives all
                // rows at once.
                this.lvSettings.ItemsSource = this.ocdtos;

            }
            catch (Exception ex)
            {
            }

            // Runs after the catch as well, so the page counts as loaded even if reading the
            // settings failed.
            this._loaded = true;
        }

        /// <summary>
        /// Se cambia el estdo de un siwtch...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SettingChangeSwitch(object sender, EventArgs e)
        {
            try
            {
                // Reads the row from the switch's binding context; if the sender is not a Switch,
                // the resulting exception ends up in the empty catch below.
                var model = (sender as Switch).BindingContext as DTOItem;
                // Each toggle opens its own Options instance, writes one property and disposes it.
                using (Options op = new Options())
                {
                    // The name selects the one Options property to update; a name with no matching
                    // case falls to default and nothing is saved.
                    switch (model.SwitchName)
                    {
                        case "swOptionVisualizationMode":
                            op.ActiveGroupAppointment = model.SwitchToogled;
                            break;
                        case "swOptionEmployeeHours":
                            op.EnableAddEmployExtend = model.SwitchToogled;
                            break;
                        case "swOptionEnableSignatureEmploy":
                            op.EnableSignatureEmploy = model.SwitchToogled;
                            break;
                        case "swOptionEnableSignatureClient":
                            op.EnableSignatureClient = model.SwitchToogled;
                            break;
                        case "swOptionSeeNoticeNumber":
                            op.SeeNoticeNumber = model.SwitchToogled;
                            break;
                        case "swActivateBudget":
                            op.BudgetActivate = model.SwitchToogled;
                            break;
                        case "swSyncInBackground":
                            op.SyncInBackground = model.SwitchToogled;
                            // Only non-Android platforms send the user's actual choice to the
                            // server; on Android the server is always told false, although the
                            // local flag still keeps the user's value.
                            if (Device.OS != TargetPlatform.Android)
                                await SetSyncInBackground(op.SyncInBackground);
                            else
                                await SetSyncInBackground(false);
                            break;
                        case "swOldPageDashboard":
                            op.OldPageDashboard = model.SwitchToogled;
                            break;
                        case "swNotFetchInForegroundWhenSync":
                            op.NotFetchInForegroundWhenSync = model.SwitchToogled;
                            break;
                        case "swNotPerformAutomaticSync":
                            op.NotPerformAutomaticSync = model.SwitchToogled;
                            break;
                        case "swSendVerboseLogs":
                            op.SendVerboseLogs = model.SwitchToogled;
                            break;
                        case "swSendDebugLogs":
                            op.SendDebugLogs = model.SwitchToogled;
                            break;
                        case "swShowWorkordersTodayByDefault":
                            op.ShowTodayWorkordersByDefault = model.SwitchToogled;
                            break;
                        case "swUseLicenseTesting":
                            op.UseTestingLicense = model.SwitchToogled;
                            break;
                        case "swDisableSignalQualityCheck":
                            op.DisableSignalQualityCheck = model.SwitchToogled;
                            // A true value means the check is now disabled, so the logged text
                            // says it was turned off.
                            string textSwitchActiveOrDesactive = model.SwitchToogled ? "desacticado" : "activado";
                            await Log.WriteAsync(ETypeLog.INFO, this.GetType().Name, $"El usuario ha {textSwitchActiveOrDesactive} la comprobación de calidad de señal");
                            break;
                        case "swKeepDisplayOn":
                            op.KeepScreenOn = model.SwitchToogled;
                            // Besides saving the preference, this applies it to the device display
                            // straight away, without waiting for a restart.
                            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = model.SwitchToogled;
                            break;
                        case "swNoPromptUpdateWorkorder":
                            op.NoPromptUpdateWorkorder = model.SwitchToogled;
                            break;
                        case "swNotStoreLogs":
                            op.NotStoreLogs = model.SwitchToogled;
                            // When storing is turned off, the stored level list becomes null; when
                            // storing is turned back on, it is reset to the single entry ALL
                            // rather than to any earlier selection.
                            if (model.SwitchToogled)
                            {
                                Log.LogLevelToStore = null;
                            }
                            else
                            {
                                // Turning the option back off restores storage of every log level.
                                Log.LogLevelToStore = new ETypeLog[] { ETypeLog.ALL };
                            }
                            break;
                        case "swCheckChangeAppointmentInRemote":
                            op.CheckAppointmentChangesInRemote = model.SwitchToogled;
                            break;
                        case "swEnhancedTelemetryFetchAndFill":
                            op.EnhancedTelemetryInFetchAndFill = model.SwitchToogled;
                            break;
                        case "swNotShowMapInCheckinPage":
                            op.NotShowMapsInCheckinPage = model.SwitchToogled;
                            break;
                        default:
                            break;
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// se configura el background....
        /// </summary>
        /// <param name="value"></param>
        private async Task SetSyncInBackground(bool value)
        {
            // Any failure here, such as having no local user or an unreachable service, is
            // silently ignored, so the server flag can fall out of step with the local option.
            try
            {
                // Skips only the server call while the page is loading; the local Options value
                // has already been written by the caller.
                if (!_loaded)
                {
                    return;
                }
                Users us = new Users(null);
                // The local user's name, password and identifier are sent as credentials together
                // with the new flag.
                DTOUserRegistration user = await us.getUserLocalAsync(true);
                WebServiceTalsaro webApi = await WebServiceTalsaro.create();
                await webApi.setEnableSyncBackground(user.User, user.Password, user.Identifier, value);
            }
            catch (Exception)
            {
            }
        }

        private async void BtDownloadDataProvider_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Removes every toolbar item, including the one just pressed, and nothing on this
                // page adds them back, so the action can run only once per page instance.
                this.ToolbarItems.Clear();
                // Disables the settings layout while the confirmation dialog is open; the finally
                // block enables it again whatever happens.
                this.slPageSettings.IsEnabled = false;
                // This handler only shows the notice; any download it describes happens outside
                // this method.
                await base.DisplayAlert("Mensaje de confirmación", $"Al pulsar en el botón de refrescar, la app se conectara a los proveedores vinculados para descargar nuevos datos. A continuación se realizará la actualización de datos, puede volver al menú principal y seguir trabajando con BELLATIX Mobile, en unos minutos terminará el proceso de sincronización automática.", "Aceptar");
            }
            catch (Exception ex)
            {
                // Unlike the switch handlers, a failure here is reported to the user with the
                // exception message.
                await base.DisplayAlert("Mensaje de error", $"Ha ocurrido el siguiente error al pulsar en el botón de actualizar datos del proveedor: {ex.Message}", "Cerrar");
            }
            finally
            {
                // Runs even if the alert fails, so the layout is not left disabled.
                this.slPageSettings.IsEnabled = true;
            }

        }

        /// <summary>
        /// Builds one "name: true/false" line per row from the current SwitchToogled values. For
        /// example, two rows A on and B off give "A: true" and "B: false" separated by a newline,
        /// and Trim removes the trailing newline.
        /// </summary>
        private void SendLogs()
        {
            // The collection is null only if the page never got as far as LoadSettings, and in
            // that case nothing is logged.
            if (this.ocdtos != null)
            {
                string logs = string.Empty;
                foreach (var setting in this.ocdtos)
                {
                    logs += $"{setting.SwitchName}: {(setting.SwitchToogled ? "true" : "false")}{Environment.NewLine}";
                }

                // Written at DEBUG level, so whether it is kept or sent depends on the logging
                // options set on this page.
                Log.Write(ETypeLog.DEBUG, GetType().Name, $"Options changed: {Environment.NewLine}{logs.Trim()}");
            }
        }

        /// <summary>
        /// Logs the final state each time the page is hidden, so leaving and returning to it
        /// produces one entry per visit.
        /// </summary>
        protected override void OnDisappearing()
        {
            this.SendLogs();
            base.OnDisappearing();
        }
    }
}
