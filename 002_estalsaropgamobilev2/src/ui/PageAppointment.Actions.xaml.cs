using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
	/// <summary>
	/// Página que contiene la administración por cita de una prestación.<br></br>
	/// Permite realizar mensajes de comunicación con el proveedor de servicios, 
	/// así como finalización de partes o desasignaciones.
	/// </summary>
	public partial class PageAppointment : ContentPage, IDisposable
	{
		/// <summary>
		/// Lectura de variables que nos indican la posibilidad de 
		/// incluir mensajes en el envio, dando acceso a los botones
		/// requeridos.
		/// </summary>
		private void UnlockItems(bool messageIncoming = false)
		{
			//Evitamos deshabilitar el botón de atrás.
			this.IsEnabled = true;
			Xamarin.Forms.NavigationPage.SetHasBackButton(this, true);
			//Forzamos a pie a deshabilitar la vista de carga.
			lvMessagesAppointment.IsRefreshing = false;
			aiProgress.IsVisible = false;
			//Cita realizada.
			if (Appointment.LocalStatus != EAppointmentState.InProgress)
			{
				tiDelete.IsEnabled = false;
				tiReject.IsEnabled = false;
				if (Appointment.LocalStatus == EAppointmentState.PendingCompletion)
				{
					tiUpdate.IsEnabled = true;
				}
				else
				{
					tiUpdate.IsEnabled = false;
				}
				tiShare.IsEnabled = true;
				tiDataInsured.IsEnabled = true;
				tiVehicle.IsEnabled = true;
				tiListBudgets.IsEnabled = true;
				btCheckin.IsEnabled = false;
				eData.IsEnabled = false;
				btSendText.IsEnabled = false;
				btAppointmentChange.IsEnabled = false;
				btLocation.IsEnabled = false;
				btCloseAppointment.IsEnabled = false;
				lvMessagesAppointment.IsPullToRefreshEnabled = false;
				btattached.IsEnabled = true;
			}
			//Desactiva items y activa refresco del listado.
			else
			{
				// Handlers are attached once per page instance; without this flag every status
				// refresh would add another subscription, and one pull or update tap would start
				// several downloads.
				if (!createEventRefreshingList)
				{
					lvMessagesAppointment.Refreshing += LvMessagesAppointment_Refreshing;
					tiUpdate.Clicked += LvMessagesAppointment_Refreshing;
					createEventRefreshingList = true;
				}
				tiDataInsured.IsEnabled = true;
				tiDelete.IsEnabled = true;
				tiListBudgets.IsEnabled = true;
				tiPhone.IsEnabled = true;
				tiReject.IsEnabled = true;
				tiShare.IsEnabled = true;
				tiUpdate.IsEnabled = true;
				tiVehicle.IsEnabled = true;
				eData.IsEnabled = true;
				btSendText.IsEnabled = true;
				btattached.IsEnabled = true;
			}
		}


		/// <summary>
		/// Desbloqueo de los botones de adjuntos según el estado de la cita. 
		/// </summary>
		private void LockUnlockAttachedButtons()
		{
			//Si estamos trabajando en local los botones se habilitaran
			if (Appointment.LocalStatus == EAppointmentState.InProgress)
			{
				//Desactivo los botones por si se esta descargando y reactualizando cita.
				if (UpdatingFromAPI)
				{
					btCheckin.IsEnabled = false;
					btAppointmentChange.IsEnabled = false;
					btDrawing.IsEnabled = false;
					btInjure.IsEnabled = false;
					btPhoto.IsEnabled = false;
					btScale.IsEnabled = false;
					tiVehicle.IsEnabled = false;
					tiListBudgets.IsEnabled = false;
					btLocation.IsEnabled = false;
					btCloseAppointment.IsEnabled = false;
				}
				else
				{

					// With forced check-in, work actions stay locked until a local check-in is
					// validated. After that Check-in is turned off and everything else is turned
					// on.
					if (option_ForceCheckin)
					{
						//Esta habilitadas las opciones de la cita Offline.
						if (Appointment.HaveCheckinValidateLocal)
						{
							btCheckin.IsEnabled = false;
							btAppointmentChange.IsEnabled = true;
							btDrawing.IsEnabled = true;
							btInjure.IsEnabled = true;
							btPhoto.IsEnabled = true;
							btScale.IsEnabled = true;
							tiVehicle.IsEnabled = true;
							tiListBudgets.IsEnabled = true;
							btLocation.IsEnabled = true;
							btCloseAppointment.IsEnabled = true;
						}
						else
						{
							// Before check-in only Check-in and Appointment Change are available.
							btCheckin.IsEnabled = true;
							btAppointmentChange.IsEnabled = true;
							btDrawing.IsEnabled = false;
							btInjure.IsEnabled = false;
							btPhoto.IsEnabled = false;
							btScale.IsEnabled = false;
							tiVehicle.IsEnabled = false;
							tiListBudgets.IsEnabled = false;
							btLocation.IsEnabled = false;
							btCloseAppointment.IsEnabled = false;
						}
					}
					//Todos los botones habilitados en local.
					else
					{
						btCheckin.IsEnabled = true;
						btAppointmentChange.IsEnabled = true;
						btDrawing.IsEnabled = true;
						btInjure.IsEnabled = true;
						btPhoto.IsEnabled = true;
						btScale.IsEnabled = true;
						tiVehicle.IsEnabled = true;
						tiListBudgets.IsEnabled = true;
						btLocation.IsEnabled = true;
						btCloseAppointment.IsEnabled = true;
					}

				}



			}
			//Si la cita está confirmada no se enviaran mensajes salvo en los tipos de respuesta.
			else
			{
				btCheckin.IsEnabled = false;
				btAppointmentChange.IsEnabled = false;
				btDrawing.IsEnabled = false;
				btInjure.IsEnabled = false;
				// Photo stays on even for jobs not in progress.
				btPhoto.IsEnabled = true;
				btScale.IsEnabled = false;
                tiVehicle.IsEnabled = false;
				tiListBudgets.IsEnabled = false;
				btLocation.IsEnabled = false;
				btCloseAppointment.IsEnabled = false;
			}
		}



        /// <summary>
        /// Manejador de la ventana para mostrar el resumen de los baremos.
        /// </summary>
        private void TiListBudget_Clicked(object sender, EventArgs e)
        {
			try
			{
				///-------Indicamos que venimos de otra pantalla-------
				IsReturned = true;
				Navigation.PushAsync(new PageAppointmentListBudgets());
			}
			catch(Exception ex)
			{
				//Do nothing.
			}
		}


		/// <summary>
		/// Manejador del botón de resumen
		/// </summary>
		private void TiReject_Clicked(object sender, EventArgs e)
		{
			try
			{
				///-------Indicamos que venimos de otra pantalla-------
				IsReturned = true;
				this.Navigation.PushAsync(new PageAppointmentSummary(true));
			}
			catch(Exception errorLVITApp)
			{
				//Do nothing.
			}
		}


		/// <summary>
		/// Reintento de envio de mensajes.
		/// </summary>
		private async void LvMessagesAppointment_Refreshing(object sender, EventArgs e)
		{
			// Only one download runs at a time: a new pass starts only after the previous token
			// reports Finished, and only if this call wins TakeControl after Renew.
			if(CancelDownload.Finished)
			{
				CancelDownload.Renew();
				if(await CancelDownload.TakeControl())
				{
					DownloadPending(CancelDownload, true);
				}	
			}
			// Reset in every case, including when no download started, so the list's spinner never
			// stays on after a pull.
			lvMessagesAppointment.IsRefreshing = false;
		}


		/// <summary>
		/// Deshabilitamos ciertas opciones para que no coincidan con proceso de carga.
		/// </summary>
		private void LockItems()
		{
			// The whole page and the back button are disabled so the user cannot leave or act
			// during loading; UnlockItems turns them back on.
			this.IsEnabled = false;
			Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
			lvMessagesAppointment.IsRefreshing = false;
			aiProgress.IsVisible = true;
			tiDataInsured.IsEnabled = false;
			tiDelete.IsEnabled = false;
			tiListBudgets.IsEnabled = false;
			tiPhone.IsEnabled = false;
			tiReject.IsEnabled = false;
			tiShare.IsEnabled = false;
			tiUpdate.IsEnabled = false;
			tiVehicle.IsEnabled = false;
			eData.IsEnabled = false;
			btSendText.IsEnabled = false;
			btattached.IsEnabled = false;
		}



		/// <summary>
		/// Gestiona la creación de mensajes.
		/// </summary>
		private async void TiInjured_Clicked(object sender, EventArgs e)
		{
			try
			{
				//Ocultar menú embebido.
				frAttached.IsVisible = false;

				///-------Indicamos que venimos de otra pantalla-------
				IsReturned = true;
				///---------------------------------------------------
				await Navigation.PushAsync(new PageAppointmentInjured(messageRequireAttention));
			}
			catch(Exception errorBLI_C)
			{
				//Do nothing.
			}
		}



		/// <summary>
		/// Manejador para operaciones de tipo CheckIn.
		/// </summary>
		private void BtCheckin_Clicked(object sender, EventArgs e)
		{
			try
			{
				//Ocultar menú embebido.
				frAttached.IsVisible = false;

				///-------Solo si no es enviado checkin-------
				if (!Appointment.HaveCheckinLocal)
				{
					//Ocultar menú embebido.
					frAttached.IsVisible = false;

					///-------Indicamos que venimos de otra pantalla-------
					IsReturned = true;
					///---------------------------------------------------
					Navigation.PushAsync(new PageAppointmentCheckIn() { RequiresAttention = messageRequireAttention });

				}
				///------No enviar un nuevo checkin mientras haya uno en local pendiente------
				else
				{
					// DisplayAlert is not awaited, so errors from it are not caught here.
					DisplayAlert("Mensaje de ayuda", "Ya se envío un mensaje de inicio de reparación, no es posible volver a enviarlo.", "Aceptar");
				}
			}
			catch(Exception errorBCI_C)
			{
				//Do nothing.
			}
		}



		/// <summary>
		/// Borrado local de la cita.
		/// </summary>
		private async void TiDelete_Clicked(object sender, EventArgs e)
		{
			bool deleteAppointment = false;
			try
			{

				// Demo jobs can always be deleted after confirmation, even if they have messages.
				// Both the claim code and the provider name must match the demo values.
				if (Appointment.ClaimCode == "Número demostración" && Appointment.ProviderName == "[DEMO] Talsaro SL")
                {
					if (await DisplayAlert("Mensaje de confirmación", "¿Está seguro que desea eliminar esta cita?", "Si", "No"))
					{
						deleteAppointment = true;
					}
				}
				else if (Appointment.Detail?.Count > 0)
                {
					await DisplayAlert("Mensaje de ayuda", "No se puede eliminar este parte, ya que, tiene mensajes asociados.", "Aceptar");
				}
				else if (await DisplayAlert("Mensaje de confirmación", "¿Está seguro que desea eliminar este parte?", "Si", "No"))
				{
					deleteAppointment = true;
				}

				// The local copy is removed first, then the page closes, so the job list shown
				// next no longer contains it.
				if (deleteAppointment)
                {
					///Si es de prueba volvemos directamente al listado de partes.
					Appointments appointments = new Appointments();
					await appointments.DeleteLocalAsync(Appointment);
					await Navigation.PopAsync();

				}


			}
			catch(Exception error_DA)
            {
				// The error is sent to the manager before the alert, so it is recorded even if the
				// user closes the page.
				await this.ws.SendDataToManager(this.dtou.User, this.dtou.Password, ETypeMessageManager.Error, "Ha ocurrido el siguiente error al intentar borrar la cita: " + error_DA.Message);
				await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al intentar borrar la cita: " + error_DA.Message, "Cerrar");
			}
		}



		/// <summary>
		/// Acciones o visualización a tomar en caso de pulsar un mensaje.
		/// </summary>
		private async void LvMessagesAppointment_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			try
			{

				//Ocultar menú embebido.
				frAttached.IsVisible = false;
				eData.Unfocus();


				DTOAppointmentDetail detailSelected = lvMessagesAppointment.SelectedItem as DTOAppointmentDetail;
				if (detailSelected != null)
				{

					//---- Solo si es detalle normal---
					if (detailSelected.DeliveryStatus == EDeliveryStatus.Error)
					{
						// Either of these texts means the session token was rejected. Endpoints
						// are downloaded again with tokens removed, and the page closes instead of
						// reporting a send error.
						if (detailSelected.ErrorDescription.Contains("Token de identificación incorrecto") ||
							(detailSelected.ErrorDescription.Contains("403") && detailSelected.ErrorDescription.Contains("Session") && detailSelected.ErrorDescription.Contains("not exists")))
						{
							// Locked while the endpoints are refreshed so no other action runs
							// against the stale session; UnlockItems runs before PopAsync so the
							// page is not left disabled.
							LockItems();
							try
							{
								Providers providers = new Providers();
								await providers.downloadUpdateEndpoints(new DTOProvidersOptions() { RemoveTokens = true });
								await DisplayAlert("Mensaje de ayuda", "Su sesión actual ya no esta vinculada con su proveedor: " + dtoprovider.Name + ", se vuelve al listado de partes en curso.", "Cerrar");
							}
							finally
							{
								UnlockItems();
							}
							await Navigation.PopAsync();

						}
						else
						{
							await this.ws.SendDataToManager(this.dtou.User, this.dtou.Password, ETypeMessageManager.Error, "Error en envío: " + detailSelected.ErrorDescription);
							await DisplayAlert("Error en envío", detailSelected.ErrorDescription, "Cerrar");
						}

					}



					///---- Localizar dirección de la cita-------
					if (detailSelected.Type == EAppointmentDetailType.Header)
					{


						// On WPF the Essentials map launcher is not used; the address opens in the
						// browser as a maps URL, with spaces turned into '+'. Example: "Calle
						// Mayor 5" becomes "Calle+Mayor+5".
						if (Device.RuntimePlatform != "WPF")
						{
							var locations = new Xamarin.Essentials.Placemark
							{
								PostalCode = Appointment.PostalCode,
								Locality = Appointment.Province,
								SubLocality = Appointment.Population,
								SubAdminArea = Appointment.Address,
								AdminArea = Appointment.Address
							};
							///-------Geolocalizar direcciones en varios mapas------
							var options = new Xamarin.Essentials.MapLaunchOptions
							{
								Name = Appointment.AddressComplete,
								NavigationMode = Xamarin.Essentials.NavigationMode.Driving
							};

							await Xamarin.Essentials.Map.OpenAsync(locations, options);
						}
						else
                        {
							// Same browser fallback as above, used for the job address on WPF.
							Device.OpenUri(new Uri("https://www.google.es/maps/place/" + Appointment.AddressComplete.Replace(" ", "+")));
						}

					}
					///--------Copiar a portapapeles los teléfonos, correos o texto.-------
					else if (detailSelected.Type == EAppointmentDetailType.Text)
					{
						string textCopy = detailSelected.ValueString;

						// Outside WPF the text goes through the system clipboard and is read back,
						// so the link check below runs on what the clipboard actually holds. On
						// WPF the original value is used unchanged.
						if (Device.RuntimePlatform != "WPF")
						{
							await Clipboard.SetTextAsync(detailSelected.ValueString);
							textCopy = await Clipboard.GetTextAsync();
						}
						
						// The check is case-insensitive and looks for "HTTP" or "WWW" anywhere in
						// the text. Such text opens as a link; any other text only shows the
						// copied notice.
						if(textCopy.ToUpper().Contains("HTTP") ||
						   textCopy.ToUpper().Contains("WWW"))
						{
							if(Device.RuntimePlatform != "WPF")
							{
								await Browser.OpenAsync(textCopy, BrowserLaunchMode.SystemPreferred);
							}
							else
							{
								Device.OpenUri(new Uri(textCopy));
							}
						}
						else
						{
							PopupNavigation.PushAsync(
								new PopupAnimationPage(new DTOPopUp() { Text = "Texto copiado" })
							);
						}
						
					}
					//----- GESTIÓN DE LA IMAGEN-------
					else if (detailSelected.Type == EAppointmentDetailType.Image)
					{
						// The list scrolls to the end before the full-size image page opens.
						DTOAppointmentDetailImage dtoAppointmentDetailImage = detailSelected.ObjectValue as DTOAppointmentDetailImage;

						//Hace scroll de forma automática al detalle seleccionado.
						ScrollToEndPosition();

						//Abrir en resolución completa la imagen.
						///-------Indicamos que venimos de otra pantalla-------
						IsReturned = true;
						///---------------------------------------------------
						await Navigation.PushAsync(new PageImage(dtoAppointmentDetailImage));
					}
					//---FIN GESTIÓN DE IMAGEN---
					else if (detailSelected.Type == EAppointmentDetailType.WorkDone)
					{
						string textCopy = detailSelected.ValueString;

						if (Device.RuntimePlatform != "WPF")
						{
							await Clipboard.SetTextAsync(detailSelected.ValueString);
							textCopy = await Clipboard.GetTextAsync();
						}

						PopupNavigation.PushAsync(
							new PopupAnimationPage(new DTOPopUp() { Text = "Texto copiado" })
						);
					}
					//Gestión de CheckIn
					else if (detailSelected.Type == EAppointmentDetailType.CheckIn)
					{
						DTOAppointmentDetailCheckin dtoAppointmentDetailCheckIn = detailSelected.ObjectValue as DTOAppointmentDetailCheckin;
						
						// A check-in stored without coordinates has the location text "Sin
						// ubicación", and there is nothing to show on a map.
						if (
							!dtoAppointmentDetailCheckIn.Location.ToString().Equals("Sin ubicación")
							)
						{

							if (Device.RuntimePlatform != "WPF")
                            {
								///-------Geolocalizar direcciones en varios mapas------
								var locations = new Xamarin.Essentials.Placemark
								{
									SubAdminArea = dtoAppointmentDetailCheckIn.Location.ToString(),
									AdminArea = dtoAppointmentDetailCheckIn.Location.ToString()
								};

								var options = new Xamarin.Essentials.MapLaunchOptions
								{
									Name = dtoAppointmentDetailCheckIn.Location.ToString(),
									NavigationMode = Xamarin.Essentials.NavigationMode.Driving
								};

								await Xamarin.Essentials.Map.OpenAsync(locations, options);
							}
							else
							{
								Device.OpenUri(new Uri("https://www.google.es/maps/place/" + dtoAppointmentDetailCheckIn.Location.ToString().Replace(" ", "+")));
							}

						}

					}

					//Reseteo de la posición si es seleccionado 
					lvMessagesAppointment.SelectedItem = null;

				}

			}
			catch(Exception error_LITA)
			{
				// Errors from tapping an item are only reported to the manager; the user sees no
				// alert.
				await this.ws.SendDataToManager(this.dtou.User, this.dtou.Password, ETypeMessageManager.Error, "Ha ocurrido el siguiente error en LvMessagesAppointment_ItemTapped: " + error_LITA.Message);
			}
		}


		/// <summary>
		/// Evitamos la selección, quitando el foco de la entrada de texto.
		/// </summary>
		private void LvMessagesAppointment_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Taking focus away from the entry closes the keyboard when an item is selected.
			eData.Unfocus();
		}

		/// <summary>
        /// Scroll de forma automática hasta el último mensaje de la cita.
        /// </summary>
        private void ScrollToEndPosition()
        {
			try
			{

				// LastOrDefault returns null on an empty list; any exception from ScrollTo is
				// ignored.
				lvMessagesAppointment.ScrollTo(ocListDTOAppointmentDetail.LastOrDefault(), ScrollToPosition.End, false);
			}
			catch(Exception)
			{
				//Do nothing.
			}
		}



		/// <summary>
		/// Gestor del compartir parte.
		/// </summary>
		private async void TiShare_Clicked(object sender, EventArgs e)
		{
			try
			{
				//Carga del summary.
				await appointments.getSummary(Appointment);
				List<string> lPhotoSketchShare = new List<string>();
				string mand_obra = " - ", cd = " - ", description = " - ";
				dataaccess.Path path = new dataaccess.Path();
				foreach (DTOAppointmentDetail dtoad in Appointment.Detail)
				{
					if (dtoad.Type == EAppointmentDetailType.Image)
					{
						// Only image details are attached, as full local paths built from the
						// image folder and the file name.
						lPhotoSketchShare.Add(path.ImagePath + ((DTOAppointmentDetailImage)dtoad.ObjectValue).Name);
					}
					else if (dtoad.Type == EAppointmentDetailType.Scales)
					{
						// Starts empty so that " - " shows only when there are no scale details;
						// each scale detail replaces the text of the one before.
						mand_obra = "";
						foreach (DTOMasterDetailLine dtomdl in ((DTOAppointmentDetailScale)dtoad.ObjectValue).ListDTOScales)
						{
							mand_obra = mand_obra + " \t" + dtomdl.QuantityAndCodeAndDescription + Environment.NewLine;
						}
					}
					else if (dtoad.Type == EAppointmentDetailType.WorkDone)
					{
						// Work-done texts are added after the initial " - ", one tab-indented line
						// each.
						cd = cd + " \t" + dtoad.ValueString + ". \n";
					}
				}
				string state;
				switch (Appointment.LocalStatus)
				{
					case EAppointmentState.InProgress: state = "Pendiente"; break;
					case EAppointmentState.Finished: state = "Finalizada"; break;
					case EAppointmentState.PendingCompletion: state = "Pendiente de envío"; break;
					case EAppointmentState.Unassigned: state = "Desasignada"; break;
					default: state = "-"; break;
				}
				if (!string.IsNullOrWhiteSpace(Appointment.Description))
				{
					description = Appointment.Description;
				}
				string strBody = "Resumen de la cita" + Environment.NewLine
									+ "· Cliente: " + Appointment.Name + Environment.NewLine
									+ "· Estado: " + state + Environment.NewLine
									+ "· Dirección:  " + Appointment.AddressShort + Environment.NewLine
									+ "· Nº de expediente: " + Appointment.ClaimCode + Environment.NewLine
									+ "· Nº de aviso: " + Appointment.ClaimInternalCode + Environment.NewLine
									+ "· Teléfonos: " + Appointment.FormatPhones + Environment.NewLine
									+ "· Descripción del trabajo a realizar: " + description + Environment.NewLine
									+ "· Descripción de trabajos realizados: " + cd + Environment.NewLine
									+ "· Baremos utilizados: " + Environment.NewLine + mand_obra;
				// The summary is logged to the manager before the share sheet opens, so it is
				// logged even if the user cancels sharing.
				strBody += Environment.NewLine;
				//Log de este notificación en mail.
				await ws.SendDataToManager(this.dtou.User, this.dtou.Password, ETypeMessageManager.Send, "El operario ha compartido el parte. " + strBody);
				//Comprobar que las imágenes existen localmente.
				if (lPhotoSketchShare.Count > 0)
				{
					await DependencyService.Get<IShare>().Show(Appointment.AddressComplete + " (" + Appointment.FormatDate + ")", strBody, lPhotoSketchShare);
				}
				else
				{
					await Share.RequestAsync(new ShareTextRequest
					{
						Title = Appointment.AddressComplete + " (" + Appointment.FormatDate + ")",
						Text = strBody
					});
				}
			}
			catch(Exception error_S)
			{
				await this.ws.SendDataToManager(this.dtou.User, this.dtou.Password, ETypeMessageManager.Error, "Ha ocurrido el siguiente error al intentar compartir los datos de la cita: "+error_S.Message);
				await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al intentar compartir los datos de la cita: "+error_S.Message, "Cerrar");
			}
		}


        /// <summary>
        /// Creamos un acceso a todos los datos a incluir en la cita.
        /// </summary>
        private async void BtScale_Clicked(object sender, EventArgs e)
		{
			try
			{
				//Ocultar menú embebido.
				frAttached.IsVisible = false;

                //Navegamos y pasamos datos a PageAppointmentScale.
                if (Appointment.LocalStatus != EAppointmentState.InProgress)
				{
					///-------Indicamos que venimos de otra pantalla-------
					IsReturned = true;
					///---------------------------------------------------
					await Navigation.PushAsync(new PageAppointmentScale(ETypeActionScale.Null));
					return;
				}

				string strActionResult = await DisplayActionSheet("Opciones disponibles",
				 "Cerrar", null,
				 "Descripción trabajo realizado",
				 "Insertar baremos (mano de obra)",
				 "Insertar baremos (materiales)",
				 "Listado de líneas"
				);

				switch (strActionResult)
				{
					case "Descripción trabajo realizado":
						///-------Indicamos que venimos de otra pantalla-------
						IsReturned = true;
						///---------------------------------------------------
						await Navigation.PushAsync(new PageAppointmentWorkDone() { RequiresAttention = messageRequireAttention });
						break;
					case "Insertar baremos (mano de obra)":
						///-------Indicamos que venimos de otra pantalla-------
						IsReturned = true;
						///---------------------------------------------------
						await Navigation.PushAsync(new PageAppointmentScale(ETypeActionScale.LabourtCost) { RequiresAttention = messageRequireAttention });
						break;
					case "Insertar baremos (materiales)":
						///-------Indicamos que venimos de otra pantalla-------
						IsReturned = true;
						///---------------------------------------------------
						await Navigation.PushAsync(new PageAppointmentScale(ETypeActionScale.Material) { RequiresAttention = messageRequireAttention });
						break;
					case "Listado de líneas":
						///-------Indicamos que venimos de otra pantalla-------
						IsReturned = true;
						///---------------------------------------------------
						await Navigation.PushAsync(new PageAppointmentScale(ETypeActionScale.Null));
						break;
				}
			}
			catch(Exception errorBS_C)
			{
				//Do nothing
			}
			finally
			{
				//Scroll al final de la página.
				ScrollToEndPosition();
			}
		}


		/// <summary>
		/// Manejador de cambios sobre la cita.
		/// </summary>
		private async void BtAppointmentChange_Clicked(object sender, EventArgs e)
		{

			try
			{
				///-------Indicamos que venimos de otra pantalla-------
				IsReturned = true;
				///---------------------------------------------------

				//Ocultar menú embebido.
				frAttached.IsVisible = false;

				await Navigation.PushAsync(new PageAppointmentChange() { RequiresAttention = messageRequireAttention });

			}
			catch (Exception errorBAC_C)
			{
				//Do nothing.
			}
		}


		/// <summary>
		/// Manejador de cierre de la página.
		/// </summary>
		private async void BtCloseAppointment_Clicked(object sender, EventArgs e)
		{

			// While a message needs attention, closing is refused and the user is told that
			// closing messages are always sent with priority.
			if (messageRequireAttention)
			{
				await DisplayAlert("Información", "Los mensajes de cierre siempre se envian con prioridad", "Aceptar");
				return;
			}

			// Closing stops here if the provider's photo requirement is not met; the message names
			// a minimum of 3 photos.
			if (!await appointments.verifyIfMustSendingPhotographiesToFinalize(Appointment))
			{
				await DisplayAlert("Información", "El proveedor de servicios requiere el envio de al menos 3 fotografias", "Aceptar");
				return;
			}


			try
			{

				//Control para un proveedor concreto para que haya una confirmación sobre el estado del Covid 19.
				if (!string.IsNullOrWhiteSpace(Appointment.UIDProvider) && !string.IsNullOrWhiteSpace(dtoprovider.Name) && dtoprovider.Name.Equals("GRUPO ZENVAZO"))
				{
					DTOAppointmentDetail dtoad_covid19 = new DTOAppointmentDetail()
					{
						Direction = EAppointmentDetailDirection.Out,
						Type = EAppointmentDetailType.Text
                    };

					//Grabamos valor en función de la respuesta.
					if (await this.DisplayAlert("Mensaje de confirmación", "¿Ha seguido las pautas para el protocolo COVID-19?", "Si", "No"))
					{
						dtoad_covid19.ObjectValue = "Protocolo COVID-19: Si";
					}
                    else
					{
						dtoad_covid19.ObjectValue = "Protocolo COVID-19: No";
					}

					// With internet the message is sent if possible; offline it is only stored as
					// Confirmed for a later send.
					EGrabType grabType = core.Utils.doIHaveInternet() ? EGrabType.SaveAndTrySendInBackground : EGrabType.JustSave;
					// The message joins the visible list only after it has been saved. If saving
					// fails, the exception skips the navigation to the closing summary.
					if (await appointments.grabMessage(Appointment, dtoad_covid19, grabType))
						ocListDTOAppointmentDetail.Add(dtoad_covid19);
					else
						throw new Exception("No se pudo guardar el mensaje en la base de datos.");
				}


				///---Navegar a la página de finalizar la cita.----
				await Navigation.PushAsync(new PageAppointmentSummary(false));
				//------------------------------------------------

			}
            catch (Exception error)
            {
                await this.ws.SendDataToManager(this.dtou.User, this.dtou.Password, ETypeMessageManager.Error, "Se ha producido una excepción al intentar finalizar: " + error.Message);
				await DisplayAlert("Mensaje de error", "Ha ocurrido un error al intentar finalizar el parte: " + error.Message, "Cerrar");
            }
		}


		/// <summary>
		/// Mnatenimiento del vehículo asociado al presupuesto.
		/// </summary>
		private void BtVehicle_Clicked(object sender, EventArgs e)
		{
			//Ocultar menú embebido.
			frAttached.IsVisible = false;

			try
			{
				///-------Indicamos que venimos de otra pantalla-------
				IsReturned = true;
				///---------------------------------------------------
				Navigation.PushAsync(new PageAppointmentVehicle());
			}
			catch (Exception errorBV_C)
			{
				//Do nothing.
			}
		}


		/// <summary>
		/// Manejador que ordena la gestión de dibujos.
		/// </summary>
		private async void BtDrawing_Clicked(object sender, EventArgs e)
		{
			try
			{
				//Ocultar menú embebido.
				frAttached.IsVisible = false;

                //Solo la galería
                if (Appointment.LocalStatus != EAppointmentState.InProgress)
				{
					///-------Indicamos que venimos de otra pantalla-------
					IsReturned = true;
					///---------------------------------------------------
					await Navigation.PushAsync(new PageAppointmentGallery(EImageType.Sketch));
					return;
				}

				string strActionResult = await DisplayActionSheet("Opciones disponibles",
				 "Cerrar", null,
				 "Realizar un dibujo",
				 "Galería de dibujos"
				);

				switch (strActionResult)
				{
					case "Realizar un dibujo":
						// Drawing is not available on WPF; only the gallery can be opened there.
						if (Device.RuntimePlatform != "WPF")
						{
							///-------Indicamos que venimos de otra pantalla-------
							IsReturned = true;
							///---------------------------------------------------
							await Navigation.PushAsync(new PageAppointmentSketch() { RequiresAttention = messageRequireAttention });
						}
						else
						{
							await DisplayAlert("Mensaje de ayuda", "No es posible realizar dibujos en esta versión de PGA Mobile.", "Cerrar");
						}
						break;
					case "Galería de dibujos":
						///-------Indicamos que venimos de otra pantalla-------
						IsReturned = true;
						///---------------------------------------------------
						await Navigation.PushAsync(new PageAppointmentGallery(EImageType.Sketch));
						break;
				}
			}
			catch (Exception errorBD_C)
			{
				//Do nothing.
			}
		}


	}
}
