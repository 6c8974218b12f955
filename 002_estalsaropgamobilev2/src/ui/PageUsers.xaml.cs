using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.pgamobile.v2.core.exceptions;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageUsers : ContentPage
    {
        Users users;
        DTOUserRegistration dtoUserRegistration;
        ObservableCollection<DTOSessionLite> ocdtosl;

        public PageUsers()
        {
            InitializeComponent();
            // The Users helper is created with null and serves every load, save and session call
            // on this page.
            users = new Users(null);
            btModifyProfile.Clicked += BtModifyProfile_Clicked;
            lstSessions.ItemTapped += LstSessions_ItemTapped;
            // Pressing Enter in each entry moves focus to the next field, in the order name,
            // surname, phone, password, repeat password.
            eName.Completed += (s, e) =>
            {
                eSurname.Focus();
            };

            eSurname.Completed += (s, e) =>
            {
                ePhone.Focus();
            };
            ePhone.Completed += (s, e) =>
            {
                ePassword.Focus();
            };

            ePassword.Completed += (s, e) =>
            {
                eRepassword.Focus();
            };
            btProfileData.Clicked += BtProfileData_Clicked;
            lstSessions.Refreshing += LstSessions_Refreshing;
            // This collection is replaced by a new instance on every LoadSessions call.
            ocdtosl = new ObservableCollection<DTOSessionLite>();
            btCancelModifyProfile.Clicked += BtCancelModifyProfile_Clicked;
            btUpdateSessions.Clicked += BtUpdateSessions_Clicked;
        }

        /// <summary>
        /// Método encargado de la acción de cargar el perfil y  las sesiones.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // This runs every time the page appears, so the profile and sessions are reloaded each
            // time. The page stays disabled while they load. If anything fails, the page is popped
            // and IsEnabled is left false.
            try
            {
                // Se desactiva la pantalla.
                this.IsEnabled = false;

                // The profile record has to be loaded before LoadProfile runs, because LoadProfile
                // reads the name, surname and phone from dtoUserRegistration.
                dtoUserRegistration = await users.getUserLocalAsync(false);
                await LoadProfile();
                await LoadSessions();

                // Se activa la pantalla.
                this.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Carga el mensaje de error que ha ocurrido, al intentar cargar el perfil y las sesiones.
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al cargar el perfil y las sesiones: " + ex.Message, "Cerrar");
                // Retrocede de página.
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Método encargado de cargar el perfil por parte del usuario, en caso de disponer de foto cargarla en la opción 
        /// de ImageButton, o si no se dispone de foto, cargar el Botón con la opción FontImageSource
        /// </summary>
        private async Task LoadProfile()
        {
            try
            {
                // En caso de existir la foto cargada en memoria, proceder a cargarla en el ImageButton.
                // En caso contrario, cargar y mostrar el Botón con la fuente FontImageSource.
                string pathImgProfile = users.getPathPhotoUserProfile();
                if (File.Exists(pathImgProfile))
                {
                    // The whole file is read into memory first, so the file is no longer open when
                    // the image is decoded later.
                    byte[] bytesArrayImage = File.ReadAllBytes(pathImgProfile);
                    MemoryStream imageStream = new MemoryStream(bytesArrayImage);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The lambda returns the same MemoryStream every time, positioned wherever
                        // the last read left it.
                        iProfilePhoto.Source = ImageSource.FromStream(() => imageStream);
                        iProfilePhoto.IsVisible = true;
                        btProfileData.IsVisible = false;
                    });
                }
                else
                {
                    // Carga una imagen por defecto al botón en caso de no disponer de foto.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // This default icon uses the application resources "DefaultColor" and
                        // "FontForPlaftform". These casts throw if either key is missing or has a
                        // different type.
                        btProfileData.ImageSource = new FontImageSource()
                        {
                            Glyph = "\uF2BD",
                            Color = (Color)Application.Current.Resources["DefaultColor"],
                            FontFamily = (OnPlatform<string>)Application.Current.Resources["FontForPlaftform"]
                        };
                        iProfilePhoto.IsVisible = false;
                        btProfileData.IsVisible = true;
                    });
                }

                // Actualización del Label encargado de mostrar el nombre de perfil,
                // rellenado de la ficha con el nombre, apellidos y teléfono.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The form fields are filled from the cached record on the main thread, after
                    // the photo branch has been queued.
                    lbProfileName.Text = dtoUserRegistration.User;
                    eName.Text = dtoUserRegistration.Name;
                    eSurname.Text = dtoUserRegistration.Surname;
                    ePhone.Text = dtoUserRegistration.Phone;
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Obtiene las sesiones recuperadas del WS y se añaden a la colección ocdtosl.
        /// </summary>
        private async Task LoadSessions()
        {
            try
            {
                // This clears the collection that is currently bound, before the web service call.
                // The list shows empty while the call is in progress, and stays empty if the call
                // throws.
                ocdtosl.Clear();
                // An exception here reaches the caller: OnAppearing pops the page, while the
                // refresh handlers only show an alert.
                List<DTOSessionLite> listSessions = await users.getSessionsWSAsync();

                // Asigna la lista de sesiones al List View.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Setting IsRefreshing back to false is what stops the pull-to-refresh
                    // spinner. Without it, a pull gesture would leave the spinner running.
                    lstSessions.IsRefreshing = true;
                    // This builds a new collection instead of filling the old one. ItemsSource
                    // must therefore be reassigned below, because LstSessions_ItemTapped removes
                    // items from whatever ocdtosl holds at that moment.
                    ocdtosl = new ObservableCollection<DTOSessionLite>(listSessions);
                    lstSessions.IsRefreshing = false;
                    lstSessions.ItemsSource = ocdtosl;
                    // Se vuelven a habilitar los controles del List View.
                    slSessions.IsVisible = true;
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Refresca la información del List View al deslizar para actualizar.
        /// </summary>
        /// <param name="sender">El control que lanza el evento.</param>
        /// <param name="e">La información del evento.</param>
        private async void LstSessions_Refreshing(object sender, EventArgs e)
        {
            try
            {
                await LoadSessions();
            }
            catch (Exception ex)
            {
                lstSessions.IsRefreshing = false;
                // Carga el mensaje de error que ha ocurrido al intentar actualizar las sesiones.
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al actualizar las sesiones: " + ex.Message, "Cerrar");
            }
        }

        /// <summary>
        /// Método que se encarga de actualizar el listado de sesiones a través del botón btUpdateSessions.
        /// </summary>
        /// <param name="sender">El control que lanza el evento.</param>
        /// <param name="e">La información del evento.</param>
        private async void BtUpdateSessions_Clicked(object sender, EventArgs e)
        {
            try
            {
                await LoadSessions();
            }
            catch (Exception ex)
            {
                // Carga el mensaje de error que ha ocurrido al intentar actualizar las sesiones.
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al actualizar las sesiones: " + ex.Message, "Cerrar");
            }
        }

        /// <summary>
        /// Evento del List View para proceder a eliminar la sesiones recogidas de la lista.
        /// Se muestra una alerta, confirmando si se quiere eliminar en concreto esa sesión.
        /// </summary>
        /// <param name="sender">El control que lanza el evento.</param>
        /// <param name="e">La información del evento.</param>
        private async void LstSessions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var item = e.Item;
                // Si la sesión seleccionada existe y se confirma, se procede a eliminarla.
                if (item is DTOSessionLite dtosl)
                {
                    // Tapping any row asks for confirmation. Answering "No" leaves both the list
                    // and the server untouched.
                    if( await DisplayAlert("Mensaje de confirmación", "¿Desea eliminar esta sesión: " + dtosl.Description + "?", "Si", "No" ) )
                    {
                        // Se desactiva el controlador de la pantalla.
                        this.IsEnabled = false;

                        await users.deleteSessionWSAsync(dtosl);
                        // The row is removed from the list only after the web service delete
                        // succeeds. If the delete throws, the list is unchanged.
                        ocdtosl.Remove(dtosl);
                    }
                }                
            }
            catch (Exception ex)
            {
                // Carga el siguiente mensaje en caso de intentar eliminar la sesión vinculada a este dispositivo.
                if (ex.Message == "It is not possible to delete the session linked with this device")
                {
                    await DisplayAlert("Mensaje de error", "No es posible eliminar la sesión vinculada a este dispositivo.", "Cerrar");
                    return;
                }
                                
                // Carga el mensaje de error general.
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al intentar liberar la sesión: " + ex.Message, "Cerrar");
            }
            finally
            {
                // Se activa la pantalla.
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Función encargada de mostrar las siguientes opciones dependiendo del contexto del usuario.
        ///     1º - Opción para sacar una fotografía mediante la cámara del dispositivo, opción que
        ///          no será desplegada en los dispositivos WINDOWS.
        ///     2º - Opción para cargar una fotografía mediante la galería del dispositivo.
        ///     3º - Opción para eliminar la foto de perfil, esta eliminará el fichero adherido
        ///          si así lo dispone, en todo caso, se actualizará el registro de Usuario.
        ///     4º - Opción para editar las credenciales del usuario.
        ///     5º - Opción para cerrar la sesión del usuario.
        /// </summary>
        /// <param name="sender">El control que lanza el evento.</param>
        /// <param name="e">La información del evento.</param>
        private async void BtProfileData_Clicked(object sender, EventArgs e)
        {
            try
            {
                string actionSheet;
                // Opciones con photo de cámara en caso de no disponer de dispositivo UWP.
                if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.WPF)
                    actionSheet = await DisplayActionSheet("Opciones disponibles", "Cerrar", null, "Cambiar foto desde la galería", "Eliminar foto de perfil", "Modificar datos del perfil", "Cerrar sesión");
                else
                    actionSheet = await DisplayActionSheet("Opciones disponibles", "Cerrar", null, "Cambiar foto desde la cámara", "Cambiar foto desde la galería", "Eliminar foto de perfil", "Modificar datos del perfil", "Cerrar sesión");
                                
                // The case labels must match the action sheet button texts exactly. Choosing
                // "Cerrar", or dismissing the sheet, matches no case and does nothing.
                switch(actionSheet)
                {
                    case "Modificar datos del perfil":
                        // The methods called in this switch are async void and are not awaited.
                        // Each one shows its own errors, so the catch below only sees failures of
                        // the action sheet or the gallery helper.
                        EditDataUser();
                        break;
                    case "Cerrar sesión":
                        CloseSessionUser();
                        break;
                    case "Cambiar foto desde la cámara":
                        LoadPhotoFromCamera();
                        break;
                    case "Cambiar foto desde la galería":
                        Stream imgStream = await DependencyService.Get<IImageHelper>().GetImageStreamAsync();
                        // A null stream means no image was picked, so nothing is saved or changed.
                        if (imgStream == null)
                            return;
                        LoadPhotoFromGallery(imgStream);
                        break;
                    case "Eliminar foto de perfil":
                        DeletePhotoProfile();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Carga el siguiente mensaje en caso de devolver una respuesta errónea o Excepción
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Función encargada de eliminar la imagen de perfil recogida del registro y almacenada en memoria, 
        /// settear los iconos y propiedades (visibilidad, color) necesarias para mostrarla en la captura.
        /// </summary>
        public async void DeletePhotoProfile()
        {
            try
            {
                // Se desactiva la pantalla.
                this.IsEnabled = false;

                // Actualización de la imagen en el botón por un icono por defecto.
                btProfileData.ImageSource = new FontImageSource()
                {
                    Glyph = "\uF2BD",
                    Color = (Color)Application.Current.Resources["DefaultColor"],
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["FontForPlaftform"]
                };

                // Seteado de todas las propiedades referentes a la foto de perfil.
                iProfilePhoto.Source = null;
                // Eliminación de la propiedad ImageProfileStream de tipo Stream.
                lbProfileName.Text = dtoUserRegistration.User;
                // The stream is cleared before the profile is saved, so the saved record has no
                // photo. The local file is deleted only after the save returns without an
                // exception.
                dtoUserRegistration.ImageProfileStream = null;
                iProfilePhoto.IsVisible = false;
                btProfileData.IsVisible = true;

                // Actualización del perfil con la eliminación del icono de perfil.
                await users.modifyUserAsync(dtoUserRegistration);

                // Eliminación del fichero si así lo dispone.
                if(File.Exists(users.getPathPhotoUserProfile()))
                    File.Delete(users.getPathPhotoUserProfile());

            }
            catch (Exception ex)
            {
                // Carga el mensaje de error general.
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al eliminar la foto de perfil: " + ex.Message, "Cerrar");
            }
            finally
            {
                // Se activa la pantalla.
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Función encargada de cargar una foto en caso que la cámara de fotos esté disponible
        /// o el dispositivo soporte la opción takePhotoSupported.
        /// Se recoge el Stream del resultado, se guarda en el registro del usuario y se muestra en el icono.
        /// </summary>
        public async void LoadPhotoFromCamera()
        {
            try
            {
                // Either flag is enough to try a capture. When both are false, an exception is
                // thrown and reported through the alert below.
                if (CrossMedia.Current.IsCameraAvailable || CrossMedia.Current.IsTakePhotoSupported)
                {
                    // Captura de la foto mediante la cámara.
                    MediaFile photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        CompressionQuality = 50,
                        CustomPhotoSize = 40,
                        PhotoSize = PhotoSize.Custom,
                        DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                    });

                    // A null result means no photo was returned, for example when the camera is
                    // closed without taking one. This is reported as an error.
                    if (photo != null)
                    {
                        // Se actualiza el dtoUserRegistration con el nuevo ImageProfileImage que será guardado cuando 
                        // se actualice el perfil.
                        dtoUserRegistration.ImageProfileStream = photo.GetStream();
                        // The profile is saved before the image is shown. If the save throws, the
                        // button and image keep their previous state, but dtoUserRegistration
                        // still holds the new stream.
                        await users.modifyUserAsync(dtoUserRegistration);

                        // Actualización del Button y carga de la foto nueva en el ImageButton.
                        btProfileData.Text = "";
                        // The lambda reads ImageProfileStream each time the image is loaded, so it
                        // returns whatever the record holds at that moment.
                        iProfilePhoto.Source = ImageSource.FromStream(() =>
                        {
                            return dtoUserRegistration.ImageProfileStream;
                        });

                        // Actualización del Nombre.
                        lbProfileName.Text = dtoUserRegistration.User;

                        // Actualización de los controladores de visibilidad de los Button e Image.
                        btProfileData.IsVisible = false;
                        iProfilePhoto.IsVisible = true;
                    }
                    else
                        throw new Exception("No se ha podido guardar la última fotografía realizada o se ha salido de la cámara, inténtelo de nuevo.");
                }
                else
                    throw new Exception("La cámara no esta disponible, revise los permisos asignados en la aplicación BELLATIX Software Mobile.");
            }
            catch (WSException ex)
            {
                // Mensaje de error
                await DisplayAlert("Mensaje de error", ex.Message, "Cerrar");
            }
            catch (Exception ex)
            {
                // Carga el mensaje de error.
                await DisplayAlert("Mensaje de error", ex.Message, "Cerrar");
            }
        }

        /// <summary>
        /// Función encargada de cargar una foto desde la galería, este elemento contará con un listado
        /// de galerías del dispositivo (Google, Files, ...) el cual, escogerá la galería seleccionada.
        /// Se devolverá un Stream que se guardarán para ser cargados en el ImageButton de la página.
        /// </summary>
        public async void LoadPhotoFromGallery(Stream imgStream)
        {
            try
            {
                // Actualiza el modelo con el Stream de la imagen seleccionada.
                dtoUserRegistration.ImageProfileStream = imgStream;
                // As with the camera, the save comes first. A failed save leaves the previous
                // image on screen, while the record keeps the new stream.
                await users.modifyUserAsync(dtoUserRegistration);
                btProfileData.Text = "";
                lbProfileName.Text = dtoUserRegistration.User;

                // Controladores de visibilidad.
                btProfileData.IsVisible = false;
                iProfilePhoto.IsVisible = true;

                // Actualización del icono imagebutton.
                iProfilePhoto.Source = ImageSource.FromStream(() =>
                {
                    return dtoUserRegistration.ImageProfileStream;
                });
            }
            catch (Exception ex)
            {
                // Carga el mensaje de error general.
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al cargar la imagen desde la galería: " + ex.Message, "Cerrar");
            }
        }

        /// <summary>
        /// Función encargada de verificar que los campos se han rellenado correctamente.
        /// </summary>
        /// <param name="list"> Lista de todos los campos de tipo string pasados por parámetros </param>
        /// <returns> True, en caso de rellenarse correctamente, false en caso contrario. </returns>            
        private Boolean VerifyText(params string[] list)
        {
            // Any null or empty argument makes this return false. If no arguments are passed at
            // all, it returns true.
            for (int i = 0; i < list.Count(); i++)
            {
                if (string.IsNullOrEmpty(list[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Función encargada de verificar que las dos contraseñas son válidas y coinciden.
        /// </summary>
        /// <returns> Retorna falso en caso de no coicidir y no poseer 8 caracteres de longitud, true en caso contrario. </returns>
        private Boolean VerifyTwoPasswords()
        {
            // Both entries are known to be non-null only because VerifyText checks them first.
            // Calling this on its own with an empty entry would throw. Example: "abcdefg" has 7
            // characters and is rejected, even if both entries match.
            if (ePassword.Text.Length >= 8 && eRepassword.Text.Length >= 8)
            {
                if (ePassword.Text == eRepassword.Text)
                {
                    return true;
                }
                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Función encargada de la acción del botón btModifyProfile.
        /// Funciones disponibles, guardar los datos modificados del usuario en el WS, 
        /// y storage en el local.
        /// </summary>
        /// <param name="sender"> El controlador del evento. </param>
        /// <param name="e"> La información del evento. </param>
        private void BtModifyProfile_Clicked(object sender, EventArgs e)
        {
            // The order of these checks matters. VerifyText must run before VerifyTwoPasswords,
            // which reads .Length on the password texts.
            if (this.VerifyText(eName.Text, eSurname.Text, ePhone.Text, ePassword.Text, eRepassword.Text))
            {
                // Las contraseñas deben poseer 8 caracteres y coincidir.
                if (VerifyTwoPasswords())
                    modifyUserData();
                else
                    DisplayAlert("Mensaje de error", "Las contraseñas deben tener un mínimo 8 carácteres y coincidir", "Cerrar");
            }
            else
            {
                // The alert is not awaited, so this handler returns right away.
                DisplayAlert("Mensaje de error", "Todos los campos son obligatorios, por favor revise el formulario", "Cerrar");
            }
        }

        /// <summary>
        /// Funcion encargada de la edición de los datos del usuario.
        /// </summary>
        private void EditDataUser()
        {
            // Se activan todos los elementos necesarios para realizar la edición de los datos del usuario.
            eName.IsEnabled = true;
            eSurname.IsEnabled = true;
            ePhone.IsEnabled = true;
            ePassword.IsVisible = true;
            eRepassword.IsVisible = true;
            btModifyProfile.IsVisible = true;
            btCancelModifyProfile.IsVisible = true;
            slSessions.IsVisible = false;
        }

        /// <summary>
        /// Función encargada de modificar y guardar los datos recibidos del usuario.
        /// </summary>
        private async void modifyUserData()
        {
            // The Save and Cancel buttons are hidden while the request runs, so neither can be
            // pressed again until it finishes.
            this.aiProgress.IsVisible = true;
            this.btModifyProfile.IsVisible = false;
            this.btCancelModifyProfile.IsVisible = false;

            try
            {
                // Se modifica al usuario en el WS y el local.
                await users.modifyUserAsync(new DTOUserRegistration()
                {
                    Name = eName.Text,
                    Surname = eSurname.Text,
                    Phone = ePhone.Text,
                    Password = ePassword.Text
                });
                // The photo actions save this record whole, so it takes the saved data.
                dtoUserRegistration = await users.getUserLocalAsync(false);
            }
            catch (Exception ex)
            {
                // Carga el mensaje de error que ha ocurrido al intentar modificar el perfil del usuario.
                await DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al actualizar sus datos: " + ex.Message, "Cerrar");
            }
            finally
            {
                // Se desactivan todos los elementos y se oculta el progresbar de carga.
                eName.IsEnabled = false;
                eSurname.IsEnabled = false;
                ePhone.IsEnabled = false;
                btModifyProfile.IsVisible = false;
                ePassword.Text = "";
                eRepassword.Text = "";
                ePassword.IsVisible = false;
                eRepassword.IsVisible = false;
                this.aiProgress.IsVisible = false;
                slSessions.IsVisible = true;
            }
        }

        /// <summary>
        /// Función encargada de cerrar la sesión del usuario, solo permitirá
        /// el cierre de sesión en local.
        /// En caso de existir error, carga el mensaje correspondiente provisto por 
        /// la Excepción.
        /// </summary>
        private async void CloseSessionUser()
        {
            try
            {
                // Only the local session is closed here. Sessions on other devices stay in the web
                // service list.
                if (await DisplayAlert("Mensaje de confirmación", "¿Esta seguro que desea cerrar sesión?", "Continuar", "Cancelar"))
                {
                    await users.closeSessionLocalAsync();
                    // Replacing MainPage discards the whole current navigation stack, so the user
                    // cannot go back to this page.
                    Application.Current.MainPage = new NavigationPage(new PageInitAccess());
                }
            }
            catch (Exception ex)
            {
                // Carga el mensaje de error que ha ocurrido al intentar cerrar sesión.
                await DisplayAlert("Mensaje de error", "Ha ocurrido un error al cerrar sesión: " + ex.Message, "Cerrar");
            }
        }

        /// <summary>
        /// Cancela los cambios que se hayan hecho del perfil, desactiva los controles, y activa la visibilidad del Stacklayout del listado
        /// de sesiones.
        /// </summary>
        /// <param name="sender">El control que lanza el evento.</param>
        /// <param name="e">La información del evento.</param>
        private async void BtCancelModifyProfile_Clicked(object sender, EventArgs e)
        {
            // Confirming only disables the controls again. The edited texts in the entries,
            // including the passwords, are kept, not reloaded.
            if (await DisplayAlert("Mensaje de confirmación", "¿Desea cancelar los cambios de su perfil?", "Aceptar", "Cancelar"))
            {
                // Se desactivan todos los elementos de edición.
                eName.IsEnabled = false;
                eSurname.IsEnabled = false;
                ePhone.IsEnabled = false;
                ePassword.IsVisible = false;
                eRepassword.IsVisible = false;
                btModifyProfile.IsVisible = false;
                btCancelModifyProfile.IsVisible = false;
                slSessions.IsVisible = true;
            }
        }
    }
}
