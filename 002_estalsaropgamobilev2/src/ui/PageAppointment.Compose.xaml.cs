	/*
	 * Handles the user actions on the appointment page: calling a contact phone, sharing the
	 * device's location as a message, adding photos from the camera or gallery, sending typed
	 * text, and toggling the attachments panel. Each outgoing item becomes a DTOAppointmentDetail
	 * passed to appointments.grabMessage, whose grab type decides whether it is only stored or
	 * also sent in the background. When that call returns true, the item is appended to
	 * ocListDTOAppointmentDetail so the conversation shows it. Photo paths share the page fields
	 * nameFile and filePath: each capture or pick sets them first, and FileCheckDimensionsAndWrite
	 * then writes the resized image to filePath. The void handlers report failures with
	 * ws.SendDataToManager and then show an alert.
	 */
	using es.talsaro.pgamobile.v2.core;
	using es.talsaro.pgamobile.v2.core.dto;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using DLToolkit.Forms.Controls;
	using Plugin.Media;
	using Plugin.Media.Abstractions;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	using es.talsaro.utils.app;
	using Xamarin.Essentials;
	using PhoneDialer = Xamarin.Essentials.PhoneDialer;
	using Path = es.talsaro.pgamobile.v2.dataaccess.Path;
	using es.talsaro.pgamobile.v2.interfaces;
	using es.talsaro.pgamobile.v2.core.exceptions;
	using es.talsaro.pgamobile.v2.dataaccess;

namespace es.talsaro.pgamobile.v2.ui
{
	public partial class PageAppointment : ContentPage, IDisposable
	{
		#region listeners
		/// <summary>
		/// Offers up to three of the appointment's phone numbers in an action sheet and dials the
		/// chosen one. Numbers shorter than nine characters are dropped. For example, numbers
		/// "123", "912345678" and "600 11 22 33" give phone1 "912345678" and phone2 "600 11 22 33",
		/// and phone3 stays "".
		/// </summary>
		async void TiPhone_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (Appointment.Phones != null)
				{
					string phone1 = "", phone2 = "", phone3 = "";
					if (Appointment.Phones.Count > 0)
					{
						List<string> listPhones = new List<string>();

						foreach (DTOPhone item in Appointment.Phones)
						{
							if (item.Number.Length >= 9)
								listPhones.Add(item.Number);
						}

						// Only the first three kept numbers fill the slots; any further ones are
						// ignored, and unused slots keep their empty string.
						for (int i = 0; i < listPhones.Count; i++)
						{
							if (i == 0)
								phone1 = listPhones[i];
							else if (i == 1)
								phone2 = listPhones[i];
							else if (i == 2)
								phone3 = listPhones[i];
							else
								break;
						}
					}

					// The alert covers both an empty Phones list and a list in which every number
					// was too short.
					if (string.IsNullOrEmpty(phone1) && string.IsNullOrEmpty(phone2) && string.IsNullOrEmpty(phone3))
					{
						await DisplayAlert("Mensaje de ayuda", "No hay teléfonos disponibles, pongase en contacto con su proveedor de partes.", "Aceptar");
						return;
					}

					// The sheet returns the text of the pressed button, or the cancel text when
					// closed; both null and "Cerrar" end the handler without dialling.
					string action = await DisplayActionSheet("Teléfonos disponibles", "Cerrar", null, phone1, phone2, phone3);
					if (!string.IsNullOrEmpty(action) && action != "Cerrar")
					{
						// Keeps only the characters '0' to '9', so "600 11 22 33" becomes
						// "600112233" and a leading '+' is dropped as well.
						string onlyNumbers = "";
						foreach (Char c in action)
						{
							if (c >= '0' && c <= '9')
								onlyNumbers += c;
						}

						if (string.IsNullOrWhiteSpace(onlyNumbers))
							throw new Exception("El número indicado no es válido");

						// Set before the page is left for the dialer.
						IsReturned = true;

						// UWP and WPF open a tel: URI directly; other platforms try PhoneDialer
						// first and fall back to the tel: URI only when the feature is reported as
						// unsupported.
						if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.WPF)
						{
							Device.OpenUri(new Uri("tel:" + onlyNumbers));
							return;
						}
						else
						{
							try
							{
								PhoneDialer.Open(onlyNumbers);
							}
							catch (FeatureNotSupportedException)
							{
								try
								{
									Device.OpenUri(new Uri("tel:" + onlyNumbers));
								}
								catch
								{
									throw;
								}
							}
						}
					}
				}
				else
					await DisplayAlert("Mensaje de ayuda", "No hay teléfonos disponibles.", "Aceptar");
			}
			catch (ArgumentNullException anEx)
			{
				// The three catch blocks do the same thing: they log the message to the manager
				// with the user's credentials, then show it with a retry hint. This also covers
				// the exception thrown when the chosen entry has no digits.
				await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un problema al intentar realizar la llamada telefónica: " + anEx.Message);
				await DisplayAlert("Mensaje de ayuda", "Ha ocurrido un problema al intentar realizar la llamada telefónica: " + anEx.Message + ". Inténtelo más tarde.", "Cerrar");
			}
			catch (FeatureNotSupportedException ex)
			{
				await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un problema al intentar realizar la llamada telefónica: " + ex.Message);
				await DisplayAlert("Mensaje de ayuda", "Ha ocurrido un problema al intentar realizar la llamada telefónica: " + ex.Message + ". Inténtelo más tarde.", "Cerrar");
			}
			catch (Exception ex)
			{
				await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un problema al intentar realizar la llamada telefónica: " + ex.Message);
				await DisplayAlert("Mensaje de ayuda", "Ha ocurrido un problema al intentar realizar la llamada telefónica: " + ex.Message + ". Inténtelo más tarde.", "Cerrar");
			}
		}

		/// <summary>
		/// Sends the current position as an outgoing text message. It requires internet access and
		/// a non-null PositionData before it reads the location. The first reverse-geocoded address
		/// is used when there is one; otherwise the string from the other geocode call on cg is
		/// sent. Each failed step throws, and the catch block shows the error to the user.
		/// </summary>
		async void BtLocation_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (Device.RuntimePlatform != Device.WPF)
				{
					// The button stays disabled while the lookup runs, so repeated taps cannot
					// start parallel requests; finally enables it again.
					frAttached.IsVisible = false;
					btLocation.IsEnabled = false;
					if (Connectivity.NetworkAccess == NetworkAccess.Internet)
					{
						crossgeolocation cg = new crossgeolocation();

						if (await cg.PositionData() != null)
						{
							var location = await cg.GetCurrentLocation();

							if (location != null)
							{
								var addresses = await cg.AddressFromPosition(location);
								if (addresses.Count() > 0)
								{
									// This detail carries messageRequireAttention, which
									// AttachedShow set from a long click; the fallback detail
									// below does not set RequiresAttention and keeps the DTO's
									// default.
									DTOAppointmentDetail dtoad_locationText = new DTOAppointmentDetail() { Direction = EAppointmentDetailDirection.Out, Type = EAppointmentDetailType.Text, RequiresAttention = messageRequireAttention, ObjectValue = addresses.FirstOrDefault() };

									if (await appointments.grabMessage(Appointment, dtoad_locationText, EGrabType.SaveAndTrySendInBackground))
									{
										// Added to the visible list only after grabMessage has
										// accepted it.
										ocListDTOAppointmentDetail.Add(dtoad_locationText);
										return;
									}
									else
										throw new Exception("Ha ocurrido un error al enviar su ubicación al destinatario. Inténtelo de nuevo pasados unos minutos.");
								}
								else
								{
									string datageoloc = await cg.GetDataGoogleGeoCode();
									DTOAppointmentDetail dtoad_locationText = new DTOAppointmentDetail() { Direction = EAppointmentDetailDirection.Out, Type = EAppointmentDetailType.Text, ObjectValue = datageoloc };

									if (await appointments.grabMessage(Appointment, dtoad_locationText, EGrabType.SaveAndTrySendInBackground))
									{
										ocListDTOAppointmentDetail.Add(dtoad_locationText);
										return;
									}
									else
										throw new Exception("Ha ocurrido un error al enviar su ubicación al destinatario. Inténtelo de nuevo pasados unos minutos.");
								}
							}
							else
								throw new Exception("No ha sido posible obtener su localización, asegurese que su dispositivo tiene internet y acceso a la ubicación.");
						}
						else
							throw new Exception("No ha sido posible obtener su localización, asegurese que su dispositivo tiene internet y acceso a la ubicación.");
					}
					else
						throw new Exception("No ha sido posible obtener su localización, asegurese que su dispositivo tiene internet y acceso a la ubicación.");
				}
				else
					await DisplayAlert("Mensaje de ayuda", "No es posible obtener la ubicación en esta versión de Windows.", "Cerrar");
			}
			catch (Exception ex)
			{
				// This text is the message of the ArgumentNullException that LINQ throws when
				// Count() is called on a null sequence, as happens with a null address list. That
				// case gets a generic retry message and is not sent to the manager.
				if (ex.Message.Contains("Value cannot be null. Parameter name: source"))
				{
					await DisplayAlert("Mensaje de error", "Ha ocurrido un error mientras se obtenía su localización. Pruebe de nuevo pasados unos minutos.", "Cerrar");
					return;
				}
				await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, ex.Message);
				await DisplayAlert("Mensaje de error", ex.Message, "Cerrar");
			}
			finally
			{
				// Runs after the early returns as well, so the button is enabled again and the
				// list scrolls to the end on every path.
				btLocation.IsEnabled = true;
				ScrollToEndPosition();
			}
		}

		/// <summary>
		/// Builds a choice string first and then acts on it in the switch. While the status is not
		/// InProgress, result stays "" and the switch does nothing. UWP and WPF offer only gallery
		/// options. Every capture or pick option asks for a photo category first; dismissing that
		/// sheet or choosing "Cerrar" breaks out and does nothing.
		/// </summary>
		async void BtPhoto_Clicked(object sender, EventArgs e)
		{
			try
			{
				frAttached.IsVisible = false;
				string result = "";
				string categoria = "";

				// Once the appointment has any local status other than InProgress, the button
				// opens the photo gallery page and offers no capture or pick.
				if (Appointment.LocalStatus != EAppointmentState.InProgress)
				{
					IsReturned = true;
					await Navigation.PushAsync(new PageAppointmentGallery(EImageType.Photo));
				}
				else if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.WPF)
				{
					string action = await DisplayActionSheet("Opciones disponibles", "Cerrar", null, "Seleccionar una desde la galería", "Seleccionar varias desde la galería", "Galería de fotos");
					result = action;
				}
				else
				{
					// With a provider UID, a stored option whose key is the constant plus "_" plus
					// that UID can skip the menu and go straight to repeated camera capture.
					bool forceMultplePhoto = false;

					if (!string.IsNullOrWhiteSpace(Appointment.UIDProvider))
					{
						using (Options opt = new Options())
						{
							// The Options instance is disposed right after this single read; "" is
							// passed as the default value.
							forceMultplePhoto = (await opt.getOptionAsync(Options.DRANONIXFORCE_USE_OF_THE_CAMERA + "_" + Appointment.UIDProvider, "")).ValueBool;
						}
					}
					
					if (forceMultplePhoto)
					{
						result = "Realizar varias fotos";
					}
					else
					{
						string action = await DisplayActionSheet("Opciones disponibles", "Cerrar", null, "Realizar una foto", "Realizar varias fotos", "Seleccionar una desde la galería", "Seleccionar varias desde la galería", "Galería de fotos");
						result = action;
					}
				}

				switch (result)
				{
					case "Realizar una foto":
						// ListStr supplies the category labels and getFromStr maps the chosen
						// label back to its enum value.
						categoria = await DisplayActionSheet("Seleccione la categoría de la foto", "Cerrar", null, CategoryImageTypes.ListStr);
						if (string.IsNullOrWhiteSpace(categoria) || categoria.Equals("Cerrar"))
							break;
						ECategoryImageType etypecategory = CategoryImageTypes.getFromStr(categoria);
						IsReturned = true;
						await CameraMultiplePhoto(false, etypecategory);
						// Whether the case returns or breaks makes no difference here, because
						// nothing follows the switch.
						return;
					case "Realizar varias fotos":
						categoria = await DisplayActionSheet("Seleccione la categoría de la foto", "Cerrar", null, CategoryImageTypes.ListStr);
						if (string.IsNullOrWhiteSpace(categoria) || categoria.Equals("Cerrar"))
							break;
						ECategoryImageType etypecategory2 = CategoryImageTypes.getFromStr(categoria);
						IsReturned = true;
						await CameraMultiplePhoto(true, etypecategory2);
						break;
					case "Seleccionar una desde la galería":
						categoria = await DisplayActionSheet("Seleccione la categoría de la foto", "Cerrar", null, CategoryImageTypes.ListStr);
						if (string.IsNullOrWhiteSpace(categoria) || categoria.Equals("Cerrar"))
							break;
						IsReturned = true;
						ECategoryImageType eccategory = CategoryImageTypes.getFromStr(categoria);
						// The platform IImageHelper provides the picked image stream.
						// OneImageFromGallery does nothing with a null stream.
						Stream imgStream = await DependencyService.Get<IImageHelper>().GetImageStreamAsync();
						await OneImageFromGallery(imgStream, eccategory);
						break;
					case "Seleccionar varias desde la galería":
						categoria = await DisplayActionSheet("Seleccione la categoría de la foto", "Cerrar", null, CategoryImageTypes.ListStr);
						if (string.IsNullOrWhiteSpace(categoria) || categoria.Equals("Cerrar"))
							break;
						IsReturned = true;
						ECategoryImageType eccategoryy = CategoryImageTypes.getFromStr(categoria);
						// The true argument asks the helper for a list of several images; null
						// entries are skipped later.
						var listPathImages = await DependencyService.Get<IImageHelper>().GetListPathImage(true);
						await MultipleImageFromGallery(listPathImages, eccategoryy);
						break;
					case "Galería de fotos":
						IsReturned = true;
						await Navigation.PushAsync(new PageAppointmentGallery(EImageType.Photo));
						break;
				}
			}
			catch (Exception ex)
			{
				// Exceptions from the photo helpers arrive here already prefixed with text
				// describing where they happened.
				await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, ex.Message);
				await DisplayAlert("Mensaje de error", ex.Message, "Cerrar");
			}
		}

		/// <summary>
		/// Copies the stream into memory in 8 KB chunks, writes a resized copy to a new file, and
		/// records it as an image detail that is saved and sent in the background. The source
		/// stream is disposed here, inside the using block. Every failure is rethrown as a plain
		/// Exception with a gallery prefix.
		/// </summary>
		public async Task OneImageFromGallery(Stream imgStream, ECategoryImageType category)
		{
			try
			{
				if (imgStream != null)
				{
					DateTime today = DateTime.Now;
					// Date and time parts are not zero-padded, so different moments can produce
					// the same leading digits; the appended tick count keeps the names apart.
					string todayf = today.Year.ToString() + today.Month.ToString() + today.Day.ToString() + "_" + today.Hour.ToString() + today.Minute.ToString() + "_" + today.Ticks.ToString();

					// Sets the shared fields that FileCheckDimensionsAndWrite reads, so this must
					// happen before that call; the next photo overwrites them.
					nameFile = "photo_g_" + Appointment.ClaimInternalCode + "_" + todayf + ".jpg";
					filePath = new Path().ImagePath + nameFile;

					using (MemoryStream memstream = new MemoryStream())
					{
						byte[] buffer = new byte[8192];
						int bytesRead;
						using (imgStream)
						{
							while ((bytesRead = imgStream.Read(buffer, 0, buffer.Length)) > 0)
							{
								memstream.Write(buffer, 0, bytesRead);
							}

							await FileCheckDimensionsAndWrite(memstream.ToArray());
						}

						// Base64 stays null; the image is referred to by its file name.
						DTOAppointmentDetailImage dtoad_img = new DTOAppointmentDetailImage() { Type = EImageType.Photo, Name = nameFile, Base64 = null, Date = today, Description = nameFile, Category = category };
						DTOAppointmentDetail dtoad = new DTOAppointmentDetail() { Type = EAppointmentDetailType.Image, RequiresAttention = messageRequireAttention, ObjectValue = dtoad_img };
						if (await appointments.grabMessage(Appointment, dtoad, EGrabType.SaveAndTrySendInBackground))
						{
							ocListDTOAppointmentDetail.Add(dtoad);
							// The scroll is queued on the main thread so it runs after the new
							// item is added to the list.
							Device.BeginInvokeOnMainThread(() => ScrollToEndPosition());
						}
						else
							throw new Exception("No ha sido posible guardar la foto en la base de datos.");
					}
				}
			}
			catch (WSException ex)
			{
				throw new Exception("Ha ocurrido un problema al enviar una foto desde la galería: " + ex.Message);
			}
			catch (Exception ex)
			{
				throw new Exception("Ha ocurrido un problema al enviar una foto desde la galería: " + ex.Message);
			}
		}

		/// <summary>
		/// Stores every non-null path as an image detail with JustSave, so nothing is sent per
		/// photo. After the loop it starts a single background send of all stored messages for this
		/// Appointment. A null or empty list does nothing.
		/// </summary>
		public async Task MultipleImageFromGallery(List<string> listPathImages, ECategoryImageType category)
		{
			try
			{
				if (listPathImages != null && listPathImages.Count > 0)
				{
					foreach (string pathFotoOriginal in listPathImages)
					{
						if (pathFotoOriginal != null)
						{
							DateTime today = DateTime.Now;
							string todayf = today.Year.ToString() + today.Month.ToString() + today.Day.ToString() + "_" + today.Hour.ToString() + today.Minute.ToString() + "_" + today.Ticks.ToString();

							nameFile = "photo_g_" + Appointment.ClaimInternalCode + "_" + todayf + ".jpg";
							filePath = new Path().ImagePath + nameFile;

							using (MemoryStream memstream = new MemoryStream())
							{
								// The whole source file is copied into memstream through the
								// reader's underlying stream.
								new StreamReader(pathFotoOriginal).BaseStream.CopyTo(memstream);

								using (Stream stream = memstream)
								{
									byte[] buffer = new byte[8192];
									int bytesRead;

									while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
									{
										memstream.Write(buffer, 0, bytesRead);
									}
								}

								await FileCheckDimensionsAndWrite(memstream.ToArray());

								DTOAppointmentDetailImage img = new DTOAppointmentDetailImage() { Type = EImageType.Photo, Name = nameFile, Base64 = null, Date = today, Description = nameFile, Category = category };
								DTOAppointmentDetail dtoad = new DTOAppointmentDetail() { Type = EAppointmentDetailType.Image, RequiresAttention = messageRequireAttention, ObjectValue = img };
								// JustSave only stores the detail; sending happens in the batch
								// started after the loop.
								if (await appointments.grabMessage(Appointment, dtoad, EGrabType.JustSave))
								{
									ocListDTOAppointmentDetail.Add(dtoad);
									Device.BeginInvokeOnMainThread(() => ScrollToEndPosition());
								}
								else
									throw new Exception("No ha sido posible guardar la foto en la base de datos.");
							}
						}
					}

					// Both control objects are released, and the gallery one is replaced by a
					// renewed duplicate that the page then takes. The batch below therefore runs
					// under a new instance, not the one used before.
					await CancelDownload.RemoveControl();
					await CancelMultipleSendFromGallery.RemoveControl();
					CancelMultipleSendFromGallery = CancelMultipleSendFromGallery.Duplicate();
					CancelMultipleSendFromGallery.Renew();
					await CancelMultipleSendFromGallery.TakeControl();

					await Task.Delay(1000);
					// StartNew with an async lambda returns a Task<Task>, and awaiting it waits
					// only until the lambda reaches its first await. The method returns while
					// sending continues. The send uses its own Appointments instance, and
					// Parameter points at Appointment only while the send runs.
					await Task.Factory.StartNew(async () =>
					{
						Appointments appointments = new Appointments();
						CancelMultipleSendFromGallery.Parameter = Appointment;
						await appointments.sendStoredMessagesAsync(CancelMultipleSendFromGallery, null);
						CancelMultipleSendFromGallery.Parameter = null;
					});
				}
			}
			catch (WSException ex)
			{
				throw new Exception("Ha ocurrido un problema al enviar varias fotos desde la galería: " + ex.Message);
			}
			catch (Exception ex)
			{
				throw new Exception("Ha ocurrido un problema al enviar varias fotos desde la galería: " + ex.Message);
			}
		}

		/// <summary>
		/// Opens the rear camera and saves the photo to the device album. Quality is 50 and the
		/// custom size is 40 percent. A null result, when no photo is returned, ends the method
		/// quietly. When MultiplePhoto is true and saving succeeds, the method calls itself, so the
		/// camera reopens until it returns no photo; each round adds another awaited call.
		/// </summary>
		async Task CameraMultiplePhoto(bool MultiplePhoto, ECategoryImageType typePhoto)
		{
			try
			{
				// Continues when either flag reports support.
				if (CrossMedia.Current.IsCameraAvailable || CrossMedia.Current.IsTakePhotoSupported)
				{
					DateTime today = DateTime.Now;
					string todayf = today.Year.ToString() + today.Month.ToString() + today.Day.ToString() + "_" + today.Hour.ToString() + today.Minute.ToString() + "_" + today.Ticks.ToString();

					nameFile = "photo_c_" + Appointment.ClaimInternalCode + "_" + todayf + ".jpg";
					filePath = new Path().ImagePath + nameFile;

					MediaFile MediaFileResult = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
					{
						CompressionQuality = 50,
						CustomPhotoSize = 40,
						PhotoSize = Plugin.Media.Abstractions.PhotoSize.Custom,
						DefaultCamera = CameraDevice.Rear,
						Directory = "dranonixfotos",
						SaveToAlbum = true
					}).ConfigureAwait(true);

					if (MediaFileResult != null)
					{
						using (MemoryStream memstream = new MemoryStream())
						{
							var stream = MediaFileResult.GetStream();
							// The stream is rewound before the copy so the whole photo is read.
							stream.Position = 0;
							byte[] buffer = new byte[8192];
							int bytesRead;
							while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
							{
								memstream.Write(buffer, 0, bytesRead);
							}

							// Passes Appointment to ResizeImage as idto; the gallery paths pass
							// null.
							await FileCheckDimensionsAndWrite(memstream.ToArray(), Appointment);
						}

						DTOAppointmentDetailImage dtoad_img = new DTOAppointmentDetailImage() { Type = EImageType.Photo, Base64 = null, Name = nameFile, Category = typePhoto, Date = today, Description = nameFile };
						DTOAppointmentDetail detail = new DTOAppointmentDetail() { ObjectValue = dtoad_img, RequiresAttention = messageRequireAttention, Type = EAppointmentDetailType.Image };

						DTOAppointmentDetail detail_to_send = detail;
						if (await appointments.grabMessage(Appointment, detail_to_send, EGrabType.SaveAndTrySendInBackground))
						{
							// Only the detail accepted by grabMessage is shown, and only then does
							// a multi-photo round continue.
							ocListDTOAppointmentDetail.Add(detail_to_send);
							Device.BeginInvokeOnMainThread(() => ScrollToEndPosition());
							if (MultiplePhoto)
							{
								IsReturned = true;
								await CameraMultiplePhoto(true, typePhoto);
								return;
							}
						}
						else
							throw new Exception("No ha sido posible guardar la foto en la base de datos.");
					}
				}
				else
					throw new Exception("La cámara no esta disponible, revise los permisos asignados en la aplicación PGA Software Mobile y pruebe a reiniciar el terminal.");
			}
			catch (WSException ex)
			{
				throw new Exception("Ha ocurrido un problema al enviar una o varias fotos desde la cámara: " + ex.Message);
			}
			catch (Exception ex)
			{
				throw new Exception("Ha ocurrido un problema al enviar una o varias fotos desde la cámara: " + ex.Message);
			}
		}

		/// <summary>
		/// Reads the dimensions through IImageHelper and always passes the bytes through
		/// ResizeImage. It writes the result to filePath, replacing any file already there, so the
		/// caller must set filePath first. idto is passed unchanged, and every exception reaches
		/// the caller unchanged.
		/// </summary>
		async Task FileCheckDimensionsAndWrite(byte[] bytes, IDTOAppointment idto = null)
		{
			try
			{
				Size size = await DependencyService.Get<IImageHelper>().GetDimensions(bytes);

				// Height decides the target. For example, a height of 2000 gives 1920x1080, a
				// height of 900 gives 1280x720, and a smaller one keeps its own size.
				if (size.Height > 1080)
				{
					File.WriteAllBytes(filePath, await DependencyService.Get<IImageHelper>().ResizeImage(bytes.ToArray(), 1920, 1080, idto));
				}
				else if (size.Height > 720)
				{
					File.WriteAllBytes(filePath, await DependencyService.Get<IImageHelper>().ResizeImage(bytes.ToArray(), 1280, 720, idto));
				}
				else
				{
					// Images at or below the 720 height still go through ResizeImage with their
					// own size; for example, 640x480 is passed as 640 by 480.
					float valueWidth = Convert.ToSingle(size.Width);
					float valueHeigth = Convert.ToSingle(size.Height);

					File.WriteAllBytes(filePath, await DependencyService.Get<IImageHelper>().ResizeImage(bytes.ToArray(), valueWidth, valueHeigth, idto));
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		/// <summary>
		/// Sends the entry's text as an outgoing message. It is skipped when the text is blank or
		/// existsNewMessage is set. With internet the message is saved and sent in the background;
		/// without it, it is only stored.
		/// </summary>
		async Task SendText(bool requires_attention = false)
		{
			try
			{
				if (!string.IsNullOrWhiteSpace(eData.Text) && !existsNewMessage)
				{
					DTOAppointmentDetail dtoad = new DTOAppointmentDetail() { Direction = EAppointmentDetailDirection.Out, Type = EAppointmentDetailType.Text, ObjectValue = eData.Text, RequiresAttention = requires_attention };

					EGrabType grabType = core.Utils.doIHaveInternet() ? EGrabType.SaveAndTrySendInBackground : EGrabType.JustSave;
					if (await appointments.grabMessage(Appointment, dtoad, grabType))
					{
						ocListDTOAppointmentDetail.Add(dtoad);
						return;
					}
					else
						throw new Exception("No se pudo guardar el mensaje en la base de datos.");
				}
			}
			catch (Exception ex)
			{
				await ws.SendDataToManager(dtou.User, dtou.Password, ETypeMessageManager.Error, "Ha ocurrido un error al intentar enviar el mensaje: " + ex.Message);
				await DisplayAlert("Mensaje de error", "Ha ocurrido un error al intentar enviar el mensaje: " + ex.Message, "Cerrar");
			}
			finally
			{
				// Runs on every path, so the entry is cleared even when saving failed, and the
				// send button is enabled again.
				btSendText.IsEnabled = true;
				eData.Unfocus();
				eData.Text = "";
				ScrollToEndPosition();
			}
		}
		
		/// <summary>
		/// Send text preview
		/// </summary>
		async void SendDataText(object sender, EventArgs e)
		{
			// Sends with RequiresAttention false, the parameter's default.
			await SendText();
		}

		void EData_Focused(object sender, FocusEventArgs e)
		{
			// Focusing the entry hides the attachments panel, so it does not stay open while
			// typing.
			frAttached.IsVisible = false;
		}

		/// <summary>
		/// Show/hide attached controls
		/// </summary>
		void AttachedShow(object sender, EventArgs e)
		{
			if (frAttached.IsVisible)
			{
				frAttached.IsVisible = false;
			}
			else
			{
				if (long_click)
				{
					messageRequireAttention = true;
					frAttached.BorderColor = Color.Red;
				}
				else
				{
					messageRequireAttention = false;
					frAttached.BorderColor = Color.White;
				}

				// Button states are refreshed before the panel becomes visible.
				LockUnlockAttachedButtons();
				
				frAttached.IsVisible = true;
			}
		}		
		void TiDataInsured_Clicked(object sender, EventArgs e)
		{
			frAttached.IsVisible = false;
			IsReturned = true;
			// The navigation is not awaited; IsReturned is set first, as in the other handlers
			// that leave the page.
			Navigation.PushAsync(new PageAppointmentInfo());
		}

		#endregion listeners

		protected override void OnDisappearing()
		{
			// Both controls are released on a pool thread without waiting, so the release may
			// finish after the page has disappeared.
			Task.Run(async () =>
			{
				await CancelDownload.RemoveControl();
				await CancelMultipleSendFromGallery.RemoveControl();
				return;
			});
			
			// Unsubscribing stops popup and notification messages from reaching this page while it
			// is hidden.
			MessagingCenter.Unsubscribe<DTOPopUp>(this, "showPopUp");
			MessagingCenter.Unsubscribe<DTOPushParameters>(this, "receiveNotification");

			base.OnDisappearing();
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the hardware back press, so that button does not leave this
			// page.
			return true;
		}
	}
}
