/*
 * Drives application startup. On Android, run first checks permissions through MessagingCenter
 * messages; it then builds the local database structure, clears temporary files and logs, and, if
 * a user is stored locally, validates the session with the web service before running the online
 * startup steps. Progress goes to the optional TextLabel, ProgressBar and RestartButton fields,
 * always on the main thread. run returns a code for the caller: 999 for permissions, 2 when
 * initial settings are not prompted, 1 when started, 0 when there is no valid session and -1 on
 * failure. Static flags make subscribers and the scheduled process manager be created once per
 * process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.core.exceptions;
using Xamarin.Forms;
using es.talsaro.utils.scheduledprocesses;
using debug = es.talsaro.utils.debug;

namespace es.talsaro.pgamobile.v2.core
{
    public class Init
    {
        /// <summary>
        /// Platform subscribers of the permission messages sent in run fill this object. On Android
        /// it must be assigned through PermissionsStatus before run, because run reads its fields
        /// directly.
        /// </summary>
        DTOPermissionsParameters permissionsStatus;
        /// <summary>
        /// Its Elapsed handler copies the data_report counter into TextLabel as text.
        /// </summary>
        System.Timers.Timer _t;
        /// <summary>
        /// Contador para el progreso
        /// </summary>
        es.talsaro.utils.dataaccess.DataReport data_report = new es.talsaro.utils.dataaccess.DataReport(0);
        /// <summary>
        /// Objecto Label para cambios de texto
        /// </summary>
        public Label TextLabel;
        /// <summary>
        /// Objeto ActivityIndicate para ocultar/mostrar
        /// </summary>
        public ActivityIndicator ProgressBar;
        public Button RestartButton;


        /// <summary>
        /// Passed to Providers.downloadUpdateEndpoints as DTOProvidersOptions.RemoveTokens during
        /// run.
        /// </summary>
        bool removeTokens;

        public Init()
        {
            _t = new System.Timers.Timer();
            _t.Elapsed += _t_Elapsed;
        }

        private void _t_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a pool thread, so the label update is
            // marshalled to the main thread.
            Device.BeginInvokeOnMainThread(async () => {
                int a = await data_report.getCounter();
                setText(a.ToString());
            });
        }

        /// <summary>
        /// Función para cambiar el texto de TextLabel
        /// </summary>
        /// <param name="txt">Texto a mostrar</param>
        /// (Do in UI Thread)
        private void setText(string txt)
        {
            // The UI fields are public and optional; the null checks let run work when the caller
            // assigned none of them.
            if (TextLabel != null)
                TextLabel.Text = txt;
        }

        /// <summary>
        /// Función para cambiar el estado de ProgressBar.IsVisible
        /// </summary>
        /// <param name="visible">Estado</param>
        /// (Do in UI Thread)
        private void setIsVisible(bool visible)
        {
            if (ProgressBar != null)
                ProgressBar.IsVisible = visible;
        }

        private void setIsVisibleRestartButton(bool visible)
        {
            if (RestartButton != null)
            {
                RestartButton.IsVisible = visible;
            }
        }

		public DTOPermissionsParameters PermissionsStatus { 
            get => permissionsStatus;
            set => permissionsStatus = value;
        }

        /// <summary>
        /// One-off repair, run only while Options.ForceRebuildPathImage is set. Detail rows with
        /// type = 2 and an empty image Name get the file name from LocalPath, and LocalPath is then
        /// cleared.
        /// </summary>
        async Task rebuildImagePath()
        {

            bool needExecute = false;

			using (Options opt = new Options()) {
                needExecute = opt.ForceRebuildPathImage;
            }

			if (needExecute)
			{
				using (DataBase db = new DataBase(true))
				{
                    List<DTOAppointmentDetail> regs = await db.Statement.selectAsync<DTOAppointmentDetail>("type = 2");
                    // Example: LocalPath "/data/files/img_01.jpg" with an empty Name gives Name
                    // "img_01.jpg" and LocalPath "". Rows that already have a Name are left alone.
                    foreach (var reg in regs.Where(reg => string.IsNullOrWhiteSpace(reg.ValueDetailImage.Name)))
                    {
                        reg.ValueDetailImage.Name = System.IO.Path.GetFileName(reg.ValueDetailImage.LocalPath);
                        reg.ValueDetailImage.LocalPath = "";
                        await db.Statement.updateAsync(reg, true);
                    }
                    // Reached only if every update succeeded. If one throws, neither this nor the
                    // flag reset below runs, so the repair is tried again on the next start.
                    db.acceptTransaction();
                }

                    // Clears the flag after the commit so later starts skip the repair.
                    using (Options opt = new Options())
                    {
                        opt.ForceRebuildPathImage = false;
                    };
                }
                
        }


        /// <summary>
        /// Static so the MessagingCenter subscriptions are registered once per process, even though
        /// both createRequeriments and run call createSubscribers.
        /// </summary>
        static bool SubscribersCreated { get; set; } = false;

        static string TAG = "Init";

		public bool RemoveTokens { 
            get => removeTokens;
            set => removeTokens = value;
        }

        /// <summary>
        /// Builds and commits the database structure and returns false if that throws. It registers
        /// the subscribers either way.
        /// </summary>
        public async Task<bool> createRequeriments()
        {
            bool result = true;

            using (DataBase db = new DataBase(true))
            {
                try
                {
                    await db.generateStructure();
                    db.acceptTransaction();
                }
                catch (Exception)
                {
                    result = false;
                }
                createSubscribers();
            }
            return result;
        }

		/// <summary>
		/// Inicia la aplicación
		/// </summary>
		/// <returns>Estado de ejecución</returns>
		async public Task<int> run(bool forceupdate = false)
        {
            // Stays -1 when structure creation fails, because every later step is skipped under
            // error.
            int option = -1;
            bool error = false;

            // Cambiamos los campos de la interface
            Device.BeginInvokeOnMainThread(() => {
                setText("Comprobando permisos...");
                setIsVisible(true);

            });

            if (Device.RuntimePlatform == "Android")
            {
                // MessagingCenter.Send calls subscribers on this thread before returning, so the
                // fields read next are the ones the platform handlers set.
                MessagingCenter.Send<DTOPermissionsParameters>(this.permissionsStatus, "allpermissionsgranted");
                if (!this.permissionsStatus.AllPermissionsGranted)
                {
                    // Cambiamos los campos de la interface
                    Device.BeginInvokeOnMainThread(() => {
                        setText("PGA-Mobile no puede continuar si no da acceso a los permisos solicitados");
                        setIsVisible(false);
                    });
                    return 999;
                }

                MessagingCenter.Send<DTOPermissionsParameters>(this.permissionsStatus, "needpermissions");
                if (PermissionsStatus.Needeed)
                {

                    MessagingCenter.Send<DTOPermissionsParameters>(this.permissionsStatus, "requestpermissions");

                    // Resends the query every second until a handler reports
                    // PermissionsPromptedInProgress. run then returns 999 without continuing
                    // startup.
                    do
                    {
                        MessagingCenter.Send<DTOPermissionsParameters>(this.permissionsStatus, "promptpermissionsinprogess");
                        await Task.Delay(1000);

                    } while (!this.permissionsStatus.PermissionsPromptedInProgress);

                    return 999;
                }
            }

            //Stopwatch
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // Cambiamos los campos de la interface
            Device.BeginInvokeOnMainThread(() => {
                setText("Iniciando la aplicación...");
                setIsVisible(true);
            });

            // Registered with this instance as subscriber on each call; it clears ExecuteException
            // on every invalidToken message received.
            MessagingCenter.Subscribe<DTOInvalidTokenParameter>(this, "invalidToken", (sender) =>
            {
                sender.ExecuteException = false;
            });

            Path path = new dataaccess.Path();

            // Creamos los requerimientos.
            try
            {
                // The inner catch covers generateStructure and the commit; the outer one covers
                // creating or disposing the DataBase. Either sets error, which skips everything up
                // to the stopwatch.
                using (DataBase db = new DataBase(true))
                {
                    try
                    {
                        await db.generateStructure();
                        db.acceptTransaction();
                    }
                    catch (Exception ex)
                    {
                        error = true;
                        Device.BeginInvokeOnMainThread(() => {
                            setText("Ha ocurrido el siguiente error: " + ex.Message);
                            setIsVisible(false);

                        });
                        await debug.Log.WriteAsync(debug.ETypeLog.Exception, TAG, "When create data structure: " + ex.Message, true);
                    }
                }
            }
            catch (Exception ex)
            {
                error = true;
                Device.BeginInvokeOnMainThread(() => {
                    setText("Ha ocurrido el siguiente error: " + ex.Message);
                    setIsVisible(false);

                });
                await debug.Log.WriteAsync(debug.ETypeLog.Exception, TAG, "When create data structure: " + ex.Message, true);
            }


            if (!error)
            {
                //Comprobamos si se debe reestablecer los datos de conexión
                using (Options opt = new Options())
                {
                    // When PromptInitialSettings is false, run returns 2 before any cleanup or
                    // session step.
                    if (!opt.PromptInitialSettings)
                    {
                        return 2;
                    }
                }
            }
            if (!error)
            {

                //Limpiamos la carpeta temporal
                Device.BeginInvokeOnMainThread(() =>
                {
                    setText("Limpiando carpeta temporal...");
                    setIsVisible(true);

                });
                try
                {
                    // Failures are ignored so a cleanup problem does not block startup.
                    path.clearTemporalFiles();
                }
                catch (Exception)
                {
                }

                //Vaciamos la tabla de logs
                Device.BeginInvokeOnMainThread(() =>
                {
                    setText("Vaciando tabla de logs...");
                    setIsVisible(true);

                });
                try
                {
                    // On the first start with DeletedLogsFile false, all logs are emptied once and
                    // the flag is set. Later starts empty only the non-error logs.
                    bool action = false;
                    using (es.talsaro.pgamobile.v2.core.Options opt = new Options())
                    {
                        action = opt.DeletedLogsFile;
                    }
                    if (!action)
                    {
                        await debug.Log.emptyLogs();
                        using (Options opt = new Options())
                        {
                            opt.DeletedLogsFile = true;
                        }
                        await debug.Log.WriteAsync(debug.ETypeLog.Verbose, TAG, "Restarted the log file", true);
                    }
                    else
                    {
                        await debug.Log.emptyNotErrorLogs();
                    }

                }
                catch (Exception )
                {
                }

				Users users = new Users();
			
                // With no stored user, option becomes 0 and no session step runs.
                if (await users.existUserLocalAsync())
                {
					// Cambiamos los campos de la interface
					Device.BeginInvokeOnMainThread(() => {
						setText("Validando la sesión...");
						setIsVisible(true);
					});

                    try
                    {
                        // Inside the outer try, so a 401 WSException from the repair or from
                        // validation reaches the session-closing handler below.
                        await rebuildImagePath();

                        try
                        {
						// A false result sets option to 0. True runs the online sequence: Firebase
						// token, provider endpoints, employee parameters, appointment cleanup,
						// services, subscribers and log forwarding.
						if (await users.validateIdentifierWSAsync())
						{
							option = 1;

							// Cambiamos los campos de la interface
							Device.BeginInvokeOnMainThread(() => {
								setText("Enviando información de la sesión...");
								setIsVisible(true);
							});

							// Generamos el token de firebase
							dataaccess.FirebaseHandler fcm = new dataaccess.FirebaseHandler();
							DTOFirebaseParameters o = new DTOFirebaseParameters();

							// A subscriber to gettoken is expected to fill o.Token before
							// sendToken reads it.
							MessagingCenter.Send<DTOFirebaseParameters>(o, "gettoken");

							await fcm.sendToken(o.Token);

							// Cambiamos los campos de la interface
							Device.BeginInvokeOnMainThread(() => {
								setText("Obteniendo proveedores de servicios...");
								setIsVisible(true);

							});

							// Recuperamos los Endpoints de Licencias
							Providers providers = new Providers();
							await providers.downloadUpdateEndpoints(new DTOProvidersOptions { RemoveTokens = removeTokens });

							// Descargamos los parámetros del empleado si tiene pasado más de un dia de la última vez.
							DateTime last;
							using (Options opt = new Options())
							{
								last = opt.LastEmployParametersDownload;
							}
							// Daily throttle: if the last download was yesterday at 10:00, a start
							// today at 09:59 skips it and one at 10:00 downloads, unless
							// forceupdate is set.
							if (last.AddDays(1) <= DateTime.Now || forceupdate)
							{
								// Cambiamos los campos de la interface
								Device.BeginInvokeOnMainThread(() => {
									setText("Obteniendo parametros de usuario...");
									setIsVisible(true);

								});
								// descargamos por cada uno de los services. Parámetros del empleado
								foreach (var endpoint in await providers.getActiveEndpointsLocal())
								{
									await users.downloadParametersFromProviderAsync(endpoint.Uid);
								}

								// Actualizamos en configuración la fecha
								using (Options opt = new Options())
								{
									opt.LastEmployParametersDownload = DateTime.Now;
								}
							}

							// Cambiamos los campos de la interface
							Device.BeginInvokeOnMainThread(() => {
								setText("Eliminando citas de proveedores desasignados...");
								setIsVisible(true);

							});
							// Appointment cleanup failures are swallowed so they never stop
							// startup.
							try
							{
								Appointments a = new Appointments();
								await a.DeleteAppointmentsFromDisabledProviders();
							}
							catch
							{
							}

							// Cambiamos los campos de la interface
							Device.BeginInvokeOnMainThread(() => {
								setText("Eliminando citas cerradas...");
								setIsVisible(true);
							});
							try
							{
								Appointments a = new Appointments();
								await a.DeleteClosedAppointments();

							}
							catch
							{
							}

							// Creamos los servicios
							createServices();

							// Creamos los subscriptores
							createSubscribers();

							// Creamos notificador para enviar los errores al manager
							debug.Log.OnWriteCompleted = async (log) =>
							{
								// The handler re-reads Options on every log write, so changes to
								// the send settings take effect without a restart.
								bool sendWebService = false;
								bool sendVerboses = false;
								bool sendClient = true;

								using (Options opt = new Options())
								{
									sendWebService = opt.SendDebugLogs;
									sendVerboses = opt.SendVerboseLogs;
									sendClient = true;
								}

								// Exception and Alert logs are always forwarded, because
								// sendClient is always true. Telemetry is always forwarded too;
								// Verbose logs need SendVerboseLogs and Debug logs need
								// SendDebugLogs.
								if (((log.Type == debug.ETypeLog.Exception) && sendClient) || ((log.Type == debug.ETypeLog.Alert) && sendClient) || ((log.Type == debug.ETypeLog.Verbose) && sendVerboses) || ((log.Type == debug.ETypeLog.Debug) && sendWebService) || (log.Type == debug.ETypeLog.Telemetry))
								{
									// Exception maps to Error, Telemetry to Telemetry and Debug to
									// Debug; Alert and Verbose stay Send.
									ETypeMessageManager type = ETypeMessageManager.Send;
									if (log.Type == debug.ETypeLog.Exception)
									{
										type = ETypeMessageManager.Error;
									}
									else if (log.Type == debug.ETypeLog.Telemetry)
									{
										type = ETypeMessageManager.Telemetry;
									}
									else if (log.Type == debug.ETypeLog.Debug)
									{
										type = ETypeMessageManager.Debug;
									}
									// The stored user's credentials are loaded for each forwarded
									// entry and used to authenticate the send.
									Users users1 = new Users();
									DTOUserRegistration user = await users1.getUserLocalAsync(true);

									dataaccess.WebServiceWebManager web = new dataaccess.WebServiceWebManager();
									await web.SendDataToManager(user.User, user.Password, type, log.Description);
								}
							};


							// Creamos el notificador de cambio de conexión
							Utils.OnInternetStateChange = (v, d) =>
							{
								using (var optgl1 = new Options())
								{
									// A Telemetry entry is written only when the new state differs
									// from the stored one and v is true.
									if (v != optgl1.LastInternetConnectionState)
									{
										if (v)
										{
											debug.Log.Write(debug.ETypeLog.Telemetry, GetType().Name, "Lost connection at " + d.ToShortDateString() + " " + d.ToShortTimeString(), true);
										}

									}
									// The state and timestamp are stored on every notification,
									// changed or not.
									optgl1.LastInternetConnectionState = v;
									optgl1.LastInternetConnectionLost = d;
								}
							};
						}
						else
						{
							option = 0;
						}
                        }
                        catch (core.exceptions.ExceptionWebServiceNotOnline ex)
                        {
                            // Offline web service: startup counts as successful and services
                            // start, but the token, provider, parameter, cleanup, subscriber and
                            // log-forwarding steps are skipped.
                            await debug.Log.WriteAsync(debug.ETypeLog.Exception, TAG, "Init.run: " + ex.Message, true);
                            option = 1;
                            createServices();

                        }
					}catch (WSException ex) when (ex.Error.Code == 401)
					{

						//Esto implica borrar datos de sesión
						Users user = new Users();
						// A 401 clears the local session and shows the restart button; run returns
						// -1.
						await user.closeSessionLocalAsync();

						Device.BeginInvokeOnMainThread(() => {
							setText("Ha ocurrido un error al cargar su perfil, pulse el botón para continuar.");
							setIsVisible(false);
							setIsVisibleRestartButton(true);
						});
						option = -1;


					}catch (Exception ex)
                    {
						// Any other failure shows its message and the restart button and returns
						// -1; the local session is kept.
						Device.BeginInvokeOnMainThread(() => {
							setText("Ha ocurrido el siguiente error: " + ex.Message);
							setIsVisible(false);
                            setIsVisibleRestartButton(true);
                        });
						option = -1;
					}
				}
                else
                {
                    option = 0;
                }
            }

			stopwatch.Stop();
            // The startup duration is logged as telemetry only when option is 1.
            if (option == 1)
            {
				await es.talsaro.utils.debug.Log.WriteAsync(es.talsaro.utils.debug.ETypeLog.Telemetry, TAG, "Application started (" + stopwatch.ElapsedMilliseconds.ToString() + " milliseconds)", true);
			}
			return option;
        }

        /// <summary>
        /// Registers the application-wide MessagingCenter handlers, using the Parameters.get()
        /// object as subscriber, and sets the static flag.
        /// </summary>
        private void createSubscribers()
        {
            // Subsribamos los mensajes
            if (SubscribersCreated)
            {
                return;
            }
            // Forwards each refreshed Firebase token to the license server. Offline errors are
            // logged; any other exception is swallowed.
            MessagingCenter.Subscribe<DTOFirebaseParameters>(Parameters.get(), "updateFCMToken", async (sender) => {
                DTOFirebaseParameters o = sender;
                dataaccess.FirebaseHandler fcm = new dataaccess.FirebaseHandler();
                try
                {
                    await fcm.updateToken(o.Token);
                }
                catch (ExceptionWebServiceNotOnline )
                {
                    await debug.Log.WriteAsync(debug.ETypeLog.Exception, TAG, "It has not possible send firebase token to license server", true);
                }catch
                {

                }
            });

            MessagingCenter.Subscribe<DTOSendStoredOptions>(Parameters.get(), "sendStoredMessages", (sender) =>
            {
            });

            // Set after both subscriptions, so a second call returns at the guard.
            SubscribersCreated = true;
        }
        // Rutina para crear los servicios
        private void createServices()
        {
            Path path = new Path();
            // Shows the status text even when the manager already exists and nothing new is
            // started.
            Device.BeginInvokeOnMainThread(() => {
                setText("Arrancando servicios...");
                setIsVisible(true);
            });

            // One manager per process runs the scheduled processes over the app database.
            if (Processes == null)
            {
                Processes = new ManagerScheduledProcesses();
                // Each scheduled process gets its own SQLite connection to path.DataBasePath
                // through this factory, built with the app's DBConnector.
                Processes.CreateStatement = () => new es.talsaro.utils.dataaccess.DBLogic(es.talsaro.utils.dataaccess.DBMSType.SQLITE, es.talsaro.utils.dataaccess.DBLogic.createStringConnection(es.talsaro.utils.dataaccess.DBMSType.SQLITE, path.DataBasePath, "", "", "", 0), dranonix.App.DBConnector, false);
                // Disposes the connection and always reports success.
                Processes.DisposeStatement = (db) => { db.Dispose(); return true; };
                Processes.addProcess(new scheduledprocesses.SendFCMToken());
                Processes.start();
            }
        }

        /// <summary>
        /// Static, so the manager and its started processes outlive this Init instance and later
        /// calls reuse them.
        /// </summary>
        static ManagerScheduledProcesses Processes { get; set; }
    }
}
