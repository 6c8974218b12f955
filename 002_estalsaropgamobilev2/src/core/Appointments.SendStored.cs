/*
 * Sends the outgoing appointment details that are still stored, and also holds smaller helpers for
 * reviewing old appointments and reporting the device location. sendStoredMessagesAsync loads the
 * pending details once. It then sends them in three phases: general blocks, images, and close
 * messages. Each phase opens its own database connection and builds a new Appointments helper on
 * it. Every send first stores the Processing status through updateDeliveryStatusAsync and then
 * calls sendAppointmentBlock, which keeps its failure text in LastException. A CancelToken is
 * checked between steps; the run stops as soon as it no longer has control.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using es.talsaro.utils.debug;
using es.talsaro.utils.app;
using es.talsaro.utils.dataaccess;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.interfaces;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.DeviceInfo.Abstractions;
using System.Runtime.CompilerServices;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using static Xamarin.Forms.PlatformConfiguration.WindowsSpecific.Page;

namespace es.talsaro.pgamobile.v2.core
{
public partial class Appointments : Base
{

		/// <summary>
		/// When no token is given, the method creates its own token named SEND_STORED and gives up
		/// at once if it cannot take control. Each progress bar is reset to zero on the main thread
		/// before anything else runs.
		/// </summary>
		public async System.Threading.Tasks.Task sendStoredMessagesAsync (es.talsaro.utils.app.CancelToken cancellationToken, Xamarin.Forms.ProgressBar[] pbs = null)
		{
			if (pbs != null) {
				Xamarin.Forms.Device.BeginInvokeOnMainThread (() => {
					var progressbar_increment = 0d;
					foreach (var pb in pbs) {
						pb.Progress = progressbar_increment;
					}
				});
			}
			if (cancellationToken == null) {
				cancellationToken = new CancelToken (Xamarin.Forms.DependencyService.Get<es.talsaro.pgamobile.v2.interfaces.IFileHelper> ().getDataStoragePath (), "SEND_STORED");
				if (!await cancellationToken.TakeControl ()) {
					return;
				}
			}

			List<DTOAppointmentDetail> to_send = null;
			// The token's Parameter selects the scope. When it is null, every appointment with a
			// provider in the InProgress, PendingCompletion or Finished state is used. Otherwise
			// only that one appointment is used.
			DTOAppointment a = (DTOAppointment) cancellationToken.Parameter;

			Stopwatch stopwatch = new Stopwatch ();
			try {
				// Timer delta
				stopwatch.Start ();

				List<DTOAppointment> appointments = null;

				// Each HaveControl check that fails simply returns. The finally block still runs
				// and writes the timing log, but only when there were details to send.
				if (!await cancellationToken.HaveControl ()) {
					return;
				}

				List<string> ids = new List<string> ();
				using (DataBase db = createDataBaseConnection (false)) {

					if (!await cancellationToken.HaveControl ()) {
						return;
					}

					if (a == null) {
                        appointments = await db.Statement.selectAsync<DTOAppointment>("     uid_provider <> ''  AND status IN (" + (int) EAppointmentState.InProgress + ", " + (int) EAppointmentState.PendingCompletion + ", " + (int) EAppointmentState.Finished + ")", "", null, 0, 0);

						foreach (var appointment in appointments) {
							ids.Add (appointment.ID.ToString ());
						}

						if (!await cancellationToken.HaveControl ()) {
							return;
						}

						// With no matching appointments the method returns here, so the IN list in
						// the next query is never built empty.
						if(ids.Count == 0) {
							return;
						}

                        // Only outgoing details in Outbox or Error are loaded. They are ordered by
                        // appointment descending and temporary_mark ascending, and the filtered
                        // sequences of each phase keep this order.
                        to_send = await db.Statement.selectAsync<DTOAppointmentDetail>("     direction = " + (int) EAppointmentDetailDirection.Out + " AND delivery_status IN (" + (int) EDeliveryStatus.Outbox + ", " + (int) EDeliveryStatus.Error + ")  AND ref_appointment IN (" + es.talsaro.utils.dataaccess.Utils.buildInString(ids.ToArray (), false) + ") ", "ref_appointment DESC, temporary_mark ASC", null, 0, 0);
						if (to_send.Count == 0) {
							// Nothing to send!
							return;
						}
					} else {
						appointments = new List<DTOAppointment> { a };
						// For a single appointment the details come from memory. Only Outbox
						// entries are taken, and no direction filter is applied.
						to_send = a.Detail.Where (reg => reg.DeliveryStatus == EDeliveryStatus.Outbox).ToList ();
					}

					if (!await cancellationToken.HaveControl ()) {
						return;
					}

					if (to_send.Count == 0) {
						return;
					}

					if (a != null) {
						MessagingCenter.Send (new DTOPopUp () {
							Text = "Existen mensajes pendientes de envio en esta cita, intente mantener la aplicación abierta mientras dure el proceso",
							Duration = 4000
						}, "showPopUp");
					} else {
						MessagingCenter.Send (new DTOPopUp () {
							Text = "Existen mensajes pendientes de envio, intente mantener la aplicación abierta mientras dure el proceso",
							Duration = 4000
						}, "showPopUp");
					}
				}

				if (!await cancellationToken.HaveControl ()) {
					return;
				}

				// Step 1: We send new appointments and others blocks
				var count = 0;
				var update_sent = false;

				// This is a lazy sequence, so each Count() call enumerates to_send again. It holds
				// every type except CloseAppointment and Image.
				var to_send_not_close = to_send.Where (reg => reg.Type != EAppointmentDetailType.CloseAppointment && reg.Type != EAppointmentDetailType.Image);
				List<Task<bool>> to_send_not_close_tasks = new List<Task<bool>>();

				using (DataBase db = createDataBaseConnection(true)) {
					// One helper, and so one connection, is shared by all the concurrent sends of
					// this phase. The connection must outlive them, which is why WaitAll comes
					// before the using block ends.
					Appointments ahelper_send_others = new Appointments (db);
					foreach (DTOAppointmentDetail msg in to_send_not_close) {
						var a_msg = msg;
						count++;

						MessagingCenter.Send(new DTONotificationStatus() { Message = "Enviando mensajes (" + count + " de " + to_send_not_close.Count() + ")" }, "sendLocalNotification");

						TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
						// StartNew with an async lambda returns a Task<Task>. Awaiting it only
						// waits until the lambda reaches its first await, so the send keeps
						// running. The TaskCompletionSource is what signals that the send has
						// really ended.
						await Task.Factory.StartNew(async () => {
							var appointment = appointments.FirstOrDefault(reg => reg.ID == a_msg.RefAppointment);
							// A detail is skipped when its appointment is not among those loaded,
							// or when the Processing status could not be stored. The task is still
							// completed in both cases.
							if (appointment != null && await ahelper_send_others.updateDeliveryStatusAsync(a_msg, EDeliveryStatus.Processing)) {
								try {
									if (!await ahelper_send_others.sendAppointmentBlock(appointment, a_msg, false)) {
										Console.Out.WriteLine("[APPOINTMENTS]: EXCEPTION raised sending a block of appointment: " + ahelper_send_others.LastException);
									}
								} catch (Exception ex) {
									Console.Out.WriteLine("[APPOINTMENTS]: EXCEPTION raised sending a block of appointment: " + ex.Message);
								}
							}
							// The result is true whether the send worked or not. Failures only
							// show up in the console output.
							tcs.SetResult(true);
						});
						to_send_not_close_tasks.Add(tcs.Task);
					}
						
					// WaitAll blocks the calling thread until every send of this phase has
					// completed.
					Task.WaitAll(to_send_not_close_tasks.ToArray());

				}

				// The count logged here is the number of candidates, not the number of successful
				// sends.
				await Log.WriteAsync (ETypeLog.Information, GetType ().Name, "Se han enviado " + (to_send_not_close.Count ()) + " mensajes almacenados (mensajes que no fueron enviados en el momento de la realización)");

				if (!await cancellationToken.HaveControl ()) {
					MessagingCenter.Send(new DTONotificationStatus() { Message = "Inactivo" }, "sendLocalNotification");
					return;
				}

				// Step 2: We send image messages
				double increment = 1d / to_send.Count;
				var progressbar_increment = 0d;

				var to_send_images = to_send.Where (reg => reg.Type == EAppointmentDetailType.Image);
				List<Task<bool>> to_send_images_tasks = new List<Task<bool>>();
				int i = 0;
				using (DataBase db = createDataBaseConnection (true)) {
					Appointments ahelper_send_close = new Appointments (db);
					// Both Count() and ElementAt(i) enumerate the filtered sequence again on every
					// iteration.
					for (i = 0; i < to_send_images.Count (); i++) {
						MessagingCenter.Send(new DTONotificationStatus() { Message = "Enviando imagenes (" + (i + 1) + " de " + to_send_images.Count() + ")" }, "sendLocalNotification");

						var a_msg = to_send_images.ElementAt(i);

						TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
						await Task.Factory.StartNew(async () => {
							var appointment = appointments.FirstOrDefault(reg => reg.ID == a_msg.RefAppointment);
							if (appointment != null && await ahelper_send_close.updateDeliveryStatusAsync(a_msg, EDeliveryStatus.Processing)) {
								try {
									if (!await ahelper_send_close.sendAppointmentBlock (appointment, a_msg, false)) {
										Console.Out.WriteLine ("[APPOINTMENTS]: EXCEPTION raised sending a block of appointment image (possible whole appointment): " + ahelper_send_close.LastException);
									}
								} catch (Exception ex) {
									Console.Out.WriteLine ("#[APPOINTMENTS][EXCEPTION]: sending a block of appointment image (possible whole appointment): " + ex.Message);
								}
							}
							tcs.SetResult(true);
						});
						to_send_images_tasks.Add(tcs.Task);

						// The wait happens at i = 0, 5, 10, and so on, so the first batch holds
						// one image and later batches hold five. With 12 images, the waits cover
						// image 1, then images 2–6, then images 7–11, and the final WaitAll covers
						// image 12.
						if (i % 5 == 0) {
							Task.WaitAll(to_send_images_tasks.ToArray());

							await Log.WriteAsync(ETypeLog.Information, GetType().Name, "Enviados " + (i+1) + " mensajes de imagen almacenados de " + to_send_images.Count() + " pendientes");
							to_send_images_tasks.Clear();
						}

						// A cancellation here waits for the images still in to_send_images_tasks
						// before the using block disposes the connection they share.
						if (!await cancellationToken.HaveControl ()) {
							Task.WaitAll(to_send_images_tasks.ToArray());
							MessagingCenter.Send(new DTONotificationStatus() { Message = "Inactivo" }, "sendLocalNotification");
							return;
						}

						if (pbs != null) {
							// The main-thread lambda reads the shared variable when it runs, so
							// the bars show whatever value it holds at that moment.
							progressbar_increment += increment;
							Device.BeginInvokeOnMainThread (() => {
								foreach (var pb in pbs) {
									pb.Progress = progressbar_increment;
								}
							});
						}
					}

					if (to_send_images_tasks.Count > 0) {
						Task.WaitAll(to_send_images_tasks.ToArray());
					}
				}
				// After a full loop, i equals the number of images. A cancellation returns earlier
				// and never reaches this log.
				await Log.WriteAsync (ETypeLog.Information, GetType ().Name, "Se han enviado " + i + " mensajes de imagen almacenados (mensajes que no fueron enviados en el momento de la realización)");

				if (!await cancellationToken.HaveControl ()) {
					MessagingCenter.Send(new DTONotificationStatus() { Message = "Inactivo" }, "sendLocalNotification");
					return;
				}

				// Step 3: We send close messages
				using (DataBase db = createDataBaseConnection (true)) {

					// Close messages go out only after the first two phases have fully completed,
					// because each phase waits for all of its tasks. This is the only phase that
					// passes true for is_close.
					Appointments ahelper_send_close = new Appointments (db);

					var to_send_close = to_send.Where (reg => reg.Type == EAppointmentDetailType.CloseAppointment);
					List<Task<bool>> to_send_close_tasks = new List<Task<bool>>();
					count = 0;
					foreach (DTOAppointmentDetail msg in to_send_close) {
						var a_msg = msg;

						count++;

						MessagingCenter.Send(new DTONotificationStatus() { Message = "Enviando cierres (" + count + " de " + to_send_close.Count() + ")" }, "sendLocalNotification");

						TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
						await Task.Factory.StartNew(async () => {
							var appointment = appointments.FirstOrDefault(reg => reg.ID == a_msg.RefAppointment);
							if (appointment != null && await ahelper_send_close.updateDeliveryStatusAsync(a_msg, EDeliveryStatus.Processing))
							{
								try
								{
									if (!await ahelper_send_close.sendAppointmentBlock(appointment, a_msg, true))
									{
										Console.Out.WriteLine("[APPOINTMENTS]: EXCEPTION raised sending a block of appointment CLOSE: " + ahelper_send_close.LastException);
									}
								} catch (Exception ex) {
									Console.Out.WriteLine("[APPOINTMENTS]: EXCEPTION raised sending a block of appointment CLOSE: " + ex.Message);
								}
							}
							tcs.SetResult(true);
						});
						to_send_close_tasks.Add(tcs.Task);

						if (pbs != null) {
							progressbar_increment += increment;
							Device.BeginInvokeOnMainThread (() => {
								foreach (var pb in pbs) {
									pb.Progress = progressbar_increment;
								}
							});
						}
					}

					// The refresh flag depends only on whether close candidates existed, not on
					// whether they were sent.
					if (to_send_close.Count() > 0) {
						update_sent = true;
					}

					Task.WaitAll(to_send_close_tasks.ToArray());
					await Log.WriteAsync (ETypeLog.Information, GetType ().Name, "Se han enviado " + (to_send_close.Count ()) + " mensajes de cierre almacenados (mensajes que no fueron enviados en el momento de la realización)");
				}

				if (a != null) {
					MessagingCenter.Send (new DTOPopUp () {
						Text = "Se han enviado todos los mensajes pendientes pertenecientes a esta cita",
						Duration = 4000
					}, "showPopUp");
				} else {
					MessagingCenter.Send (new DTOPopUp () {
						Text = "Se han enviado todos los mensajes pendientes",
						Duration = 4000
					}, "showPopUp");
				}

				if (update_sent) {
					// The refresh message carries the shared Parameters instance.
					MessagingCenter.Send<Parameters> (Parameters.get (), "refresh");
				}

				// The Finished flag set here decides whether the finally block logs the run as
				// finished or as canceled.
				await cancellationToken.MarkAsFinished ();

				MessagingCenter.Send(new DTONotificationStatus() { Message = "Inactivo" }, "sendLocalNotification");
			} catch (Exception ex) {
				// The error is logged and then rethrown to the caller, and the finally block still
				// runs.
				await Log.WriteAsync (ETypeLog.Error, GetType ().Name, "The following error has occurred in the function Appointments.sendStoredMessages: " + ex.Message);
				throw;
			} finally {
				stopwatch.Stop ();
				cancellationToken.MarkAsFinished ();

				// Elapsed time is logged only when something was loaded to send.
				if (to_send != null && to_send.Count > 0) {
					if (cancellationToken.Finished) {
						await Log.WriteAsync (ETypeLog.Verbose, this.GetType ().Name + ".sendStoredMessages", "Send stored messages finished (" + stopwatch.ElapsedMilliseconds + " milliseconds)");
					} else {
						await Log.WriteAsync (ETypeLog.Verbose, this.GetType ().Name + ".sendStoredMessages", "Send stored messages canceled (" + stopwatch.ElapsedMilliseconds + " milliseconds)");
					}
				}
				stopwatch = null;
			}
		}

		/// <summary>
		/// This is set only by sendAppointmentBlock on this instance. Within a phase, every task
		/// shares one instance, so it holds the text of the most recent failure.
		/// </summary>
		internal string LastException { get; private set; }

		/// <summary>
		/// Sends one stored detail through sendMessageFromAppointmentV2. False when the send was
		/// not handled; the reason is kept in LastException.
		/// </summary>
		internal async Task<bool> sendAppointmentBlock(DTOAppointment appointment, DTOAppointmentDetail msg, bool is_close)
		{
			try {
				// A false result takes the detail's ErrorDescription as the reason, and an
				// exception takes its Message. Both cases return false instead of throwing.
				if (await sendMessageFromAppointmentV2(msg, appointment)) {
					return true;
				}
				LastException = msg.ErrorDescription;
			} catch (Exception ex) {
				LastException = ex.Message;
			}
			return false;
		}

		/// <summary>
		/// Stores a detail's delivery status; the row is found by the detail's own key. Only the
		/// stored row changes: the detail in memory keeps its own status.
		/// </summary>
		internal async Task<bool> updateDeliveryStatusAsync(DTOAppointmentDetail d, EDeliveryStatus status)
		{
			// The new status is set only long enough for updateAsync to write it. The finally
			// restores the old value even if the update throws. For example, an Outbox detail ends
			// up as Processing in the database but still as Outbox in memory.
			var kept = d.DeliveryStatus;
			d.DeliveryStatus = status;
			try { return await Statement.updateAsync(d, true); }
			finally { d.DeliveryStatus = kept; }
		}

		#region Methods used to review old appointments

		/// <summary>
		/// The local ID is first looked up from the remote ID and provider with the flag set to
		/// true, and again with false when that gives no positive ID. The thirds are then read for
		/// the ID that was found.
		/// </summary>
		public async Task<List<DTOResponseThird>> getThirdsAsync(IDTOAppointment idappointment)
		{
			List<DTOResponseThird> thirds;
			using (DataBase db = createDataBaseConnection(true))
			{
				var ahelper = new Appointments(db);
				var id_appointment = await ahelper.getIDByIDRemote(idappointment.IDRemote, idappointment.UIDProvider, true);
				if (id_appointment <= 0)
				{
					id_appointment = await ahelper.getIDByIDRemote(idappointment.IDRemote, idappointment.UIDProvider, false);
				}

				// The ID is an integer concatenated into the filter, so it needs no quoting.
				thirds = await db.Statement.selectAsync<DTOResponseThird>("ref_appointment = " + id_appointment, "", null, 0, 0);
			}
			return thirds;
		}

		/// <summary>
		/// Unlike getThirdsAsync, this filters directly on the appointment's local ID through a
		/// named filter.
		/// </summary>
		internal async Task<List<DTOResponseThird>> GetThirdsAsync(DTOAppointment a)
		{
			List<DTOResponseThird> thirds;
			using (DataBase db = createDataBaseConnection(true))
			{
				thirds = await db.Statement.selectAsync<DTOResponseThird>(
					new StatementOptions()
                    {
						Filters = new List<Filter>()
				    {
					    new Filter()
					    {
						    Name = "DTOResponseThirdRefAppointment",
						    ObjectValue = a.ID
					    }
				    }
                    });
			}
			return thirds;
		}

		/// <summary>
		/// The connection is disposed only after the awaited select completes, because the return
		/// sits inside the using block.
		/// </summary>
		internal async Task<List<DTOPhone>> GetPhonesAsync(DTOAppointment a)
        {
			using (DataBase db = createDataBaseConnection(true))
			{
				return await db.Statement.selectAsync<DTOPhone>(
					new StatementOptions()
					{
						Filters = new List<Filter>()
				{
					new Filter()
					{
						Name = "DTOPhoneRefAppointment",
						ObjectValue = a.ID
					}
				}
					});
			}
		}

		/// <summary>
		/// The checks run in a fixed order, and the first match wins. RequireUpdate on the stored
		/// appointment gives Required. A Cancel notification for the same remote ID and provider
		/// also gives Required. The NoPromptUpdateWorkorder option gives No. A missing last-update
		/// record gives Optional. Otherwise the age rule decides.
		/// </summary>
		internal async Task<EDownloadOption> IsRequiredDoUpdateAppointment(DTOAppointment a)
		{
			using (DataBase db = createDataBaseConnection(true))
			{
				var last_appoint = await db.Statement.selectFirstIfExistsAsync<DTOAppointment>(
					new StatementOptions()
					{
						Filters = new List<Filter>()
						{
							new Filter()
							{
								Name = "DTOAppointmentBaseID",
								ObjectValue = a.ID
							}
						}
					});

				if(last_appoint.RequireUpdate)
                {
					return EDownloadOption.Required;
                }

				var notifies = await db.Statement.selectFirstIfExistsAsync<DTONotification>(
					new StatementOptions()
					{
						Filters = new List<Filter>()
						{
							new Filter()
							{
								Name = "DTONotificationIdRemote",
								ObjectValue = a.IDRemote
							},
							new Filter()
							{
								Name = "DTONotificationUIDProvider",
								ObjectValue = a.UIDProvider
							},
							new Filter()
							{
								Name = "DTONotificationType",
								ObjectValue = (int)ENotificationType.Cancel
							}
						}
					});
				if (notifies != null && notifies.Count > 0)
				{
					return EDownloadOption.Required;
				}

				using (Options o = new Options(db))
				{
					if (o.NoPromptUpdateWorkorder)
					{
						return EDownloadOption.No;
					}
				}

				var last_update = await db.Statement.selectFirstIfExistsAsync<DTOLastUpdateAppointment>(
					new StatementOptions()
					{
						Filters = new List<Filter>()
				        {
					        new Filter()
					        {
						        Name = "DTOLastUpdateAppointmentRefAppointment",
						        ObjectValue = a.ID
					        }
				        }
					});
				// An appointment that has never been stamped by UpdateLastUpdateAppointment is
				// always offered as Optional.
				if (last_update == null)
				{
					return EDownloadOption.Optional;
				} else {
					// An update older than 60 minutes gives No, and a recent one gives Optional. For
					// example, an update at 10:00 checked at 11:30 gives 11:00 < 11:30, so the
					// result is No.
					return last_update.Date.AddMinutes(60) < DateTime.Now ? EDownloadOption.No : EDownloadOption.Optional;
				}
			}
		}

		/// <summary>
		/// This works as an upsert. The record is updated first and inserted only when updateAsync
		/// returns false. The stamp uses local DateTime.Now, the same clock
		/// IsRequiredDoUpdateAppointment compares against.
		/// </summary>
		internal async Task UpdateLastUpdateAppointment(DTOAppointment a)
		{
			using (DataBase db = createDataBaseConnection(true))
			{
				var new_last_update = new DTOLastUpdateAppointment()
				{
					RefAppointment = a.ID,
					Date = DateTime.Now
				};

				if (!await db.Statement.updateAsync(new_last_update, true))
				{
					await db.Statement.insertAsync(new_last_update);
				}
			}
		}

		#endregion

		/// <summary>
		/// The provider is loaded by UID on a short-lived connection. Nothing is sent when the
		/// provider's API version is below the minimum or there is no internet access.
		/// </summary>
		public async Task SendLocationToProvider(string uid)
		{
			DTOProvider provider = null;
			using (DataBase db = createDataBaseConnection(true))
			{
				var phelper = new Providers(db);
				var p = await phelper.getByUID(uid);
				provider = p;
			}

			if (provider.APIVersion < Parameters.MINOR_API_VERSION_FOR_SEND_LOCATION || Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				return;
			}

			var cg = new crossgeolocation ();
			var the_position = await cg.PositionData ();
			// A null position ends the call before the current location is requested.
			if (the_position == null) {
				return;
			}

			var location = await cg.GetCurrentLocation ();
			var ws = await WebServiceWebAPI.create(provider.Endpoint, provider.IdProvider);
			ws.Token = provider.LastToken;

			// The web service client is given this callback to get a fresh token. It loads the
			// local user and forces a token update using that user's credentials.
			ws.CreateNewTokenEvent = async () => {
				var phelper = new Providers();
				var uhelper = new Users(null);
				var user = await uhelper.getUserLocalAsync(true);
				return await phelper.forceUpdateTokenFromProvider(provider, user.Identifier, user.User, user.Password);
			};

			try
			{
				// Convert.ToString formats each coordinate with the current culture, so the
				// decimal separator follows the device locale.
				var new_location = new DTORequestLocation () {
					Altitude = Convert.ToString(location.Altitude),
					Latitude = Convert.ToString(location.Latitude),
					Longitude = Convert.ToString(location.Longitude)
				};

				// Errors from building or sending the request are logged with TAG and are not
				// rethrown. Failures before the try block still reach the caller.
				await ws.SendLocation(new_location);
				await Log.WriteAsync(ETypeLog.Information, TAG, "Send location to provider: " + uid);
			} catch (Exception ex)
			{
				await Log.WriteAsync(ETypeLog.Error, TAG, "Error when send location to provider: " + uid + " : " + ex.Message);
			}
		}
	}
}
