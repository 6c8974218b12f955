/*
 * Login screen that takes an email, a password and an optional device description, checks them,
 * and signs the user in through the Users service. The constructor wires focus chaining and button
 * handlers. Both login buttons go through BtLogin_Clicked, which validates the input before
 * calling verifyLogin; OnAppearing calls verifyLogin directly when credentials were passed in.
 * verifyLogin hides the inputs and shows progress. It asks the server for existing sessions, lets
 * the user reuse one or create a new one, logs in, notifies the manager service and replaces the
 * main page. A finally block restores the form whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.core.exceptions;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.utils.crypt;
using Plugin.DeviceInfo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageLogin : ContentPage
    {
        /// <summary>
        /// Credentials handed to the constructor; when both are non-empty, OnAppearing fills the
        /// entries and starts the login without user input.
        /// </summary>
        private string _userReg;
        private string _passReg;
        /// <summary>
        /// Password visibility flag: 0 means the entry is masked, 1 means it shows plain text;
        /// BtPassView_Clicked flips it on each click.
        /// </summary>
        private int seePass = 0;

        /// <summary>
        /// Create a new LoginPage
        /// </summary>
        /// <param name="userReg">The user recovering to the incoming intent (The login or email)</param>
        /// <param name="passReg">The password recovering to the incoming intent</param>
        public PageLogin(string userReg, string passReg)
        {
            this.InitializeComponent();

            _userReg = userReg;
            _passReg = passReg;

            // Focus starts on the email entry, and the Completed handlers below move it on to the
            // password and then to the login button.
            this.eEmail.Focus();

            this.eEmail.Completed += (s, e) =>
                {
                    this.ePassword.Focus();
                };

            this.ePassword.Completed += (s, e) =>
                {
                    this.btLogin.Focus();
                };

            // The toolbar item and the button share one handler, so both run the same empty and
            // format checks.
            this.tiLogin.Clicked += BtLogin_Clicked;
            this.btLogin.Clicked += BtLogin_Clicked;

            // Shows the description verifyLogin falls back to when eDescription is left empty,
            // e.g. model "X" and device name "Y" give "X (Y)".
            this.eDescription.Placeholder = CrossDeviceInfo.Current.Model + " (" + CrossDeviceInfo.Current.DeviceName + ")";

            this.btPasswordRecovery.Clicked += BtPasswordRecovery_Clicked;
            this.btPassView.Clicked += BtPassView_Clicked;
        }


        /// <summary>
        /// Method for hide or see password text on screen.
        /// </summary>
        private void BtPassView_Clicked(object sender, EventArgs e)
        {
            // Each click swaps the icon glyph, sets IsPassword to the opposite state and updates
            // the flag, so the icon and the masking stay in step.
            if (seePass == 0)
            {
                btPassView.ImageSource = new FontImageSource { Glyph = "\uF070", Color = (Color)Application.Current.Resources["DefaultColor"], FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["FontForPlaftform"] };
                seePass = 1;
                ePassword.IsPassword = false;
            }
            else
            {
                btPassView.ImageSource = new FontImageSource { Glyph = "\uF06E", Color = (Color)Application.Current.Resources["DefaultColor"], FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["FontForPlaftform"] };
                seePass = 0;
                ePassword.IsPassword = true;
            }
        }

        /// <summary>
        /// Event for the LastPage recovery
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Both values must be non-empty, otherwise the page just waits for input; this path
            // skips the email format check in BtLogin_Clicked.
            if (!string.IsNullOrEmpty(_userReg) && !string.IsNullOrEmpty(_passReg))
            {
                this.eEmail.Text = _userReg;
                this.ePassword.Text = _passReg;
                await this.verifyLogin();
            }
        }

        /// <summary>
        /// Request a new change password.
        /// </summary>
        private async void BtPasswordRecovery_Clicked(object sender, EventArgs e)
        {
            //Go to Request New Password
            await this.Navigation.PushAsync(new PageRequestNewPassword());
        }

        /// <summary>
        /// Verify the input email and password before continue.
        /// </summary>
        private async void BtLogin_Clicked(object sender, EventArgs e)
        {
            // The empty checks run before verifyEmail, so Regex.IsMatch never receives null text,
            // which it would reject with an exception.
            if (!string.IsNullOrEmpty(this.eEmail.Text) && !string.IsNullOrEmpty(this.ePassword.Text))
            {
                if (verifyEmail())
                {
                    await verifyLogin();
                }
                else
                {
                    await this.DisplayAlert("Mensaje de error", "El formato de la cuenta de email no es válido", "Cerrar");
                }
            }
            else
            {
                await this.DisplayAlert("Mensaje de error", "El usuario o la contraseña no pueden estar vacíos", "Cerrar");
            }
        }

        /// <summary>
        /// Verify a input email.
        /// </summary>
        /// <returns>True if is valid and False if not.</returns>
        private bool verifyEmail()
        {
            string regex = "\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*";

            if (Regex.IsMatch(this.eEmail.Text, regex))
            {
                if (Regex.Replace(this.eEmail.Text, regex, string.Empty).Length == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Verify the login.
        /// </summary>
        private async Task verifyLogin()
        {
            // The whole flow sits in one try so the finally block can undo the busy state set just
            // below, even when a call throws.
            try
            {
                //marks mobile's UI as busy
                Device.BeginInvokeOnMainThread(() =>
                {
                    // UI changes are queued on the main thread and not awaited, so the network
                    // calls below may start before they are applied.
                    this.IsEnabled = false;
                    NavigationPage.SetHasBackButton(this, false);

                    ToolbarItems.Remove(tiLogin);
                    eEmail.IsVisible = false;
                    ePassword.IsVisible = false;
                    btLogin.IsVisible = false;
                    btPasswordRecovery.IsVisible = false;
                    btPassView.IsVisible = false;
                    aiProgress.IsVisible = true;
                });

                Users user = new Users(null);

                String NewDescription;

                //Set description from the entry if it is not empty
                if (!string.IsNullOrEmpty(eDescription.Text))
                {
                    NewDescription = CrossDeviceInfo.Current.Model + " (" + eDescription.Text + ")";
                }
                else
                {
                    NewDescription = CrossDeviceInfo.Current.Model + " (" + CrossDeviceInfo.Current.DeviceName + ")";
                }

                var doneLogin = false;

                // The device Id is hashed once and the same value goes to both session validation
                // and doLoginAsync.
                String idDevice = MD5Utils.getHash(CrossDeviceInfo.Current.Id);

                DTOFirebaseParameters firebase = new DTOFirebaseParameters();
                // The DTO is sent under the "gettoken" message; its Token is read afterwards and
                // passed to every doLoginAsync call.
                MessagingCenter.Send<DTOFirebaseParameters>(firebase, "gettoken");

                // The session query and the validation call receive the MD5 hash of the password,
                // while doLoginAsync receives the entry text itself.
                List<DTOSessionLite> listSessions = await user.getSessionsWSAsync(eEmail.Text, MD5Utils.getHash(ePassword.Text));

                if (listSessions.Count() > 0)
                {
                    //Then show modal logic and wait 
                    TaskCompletionSource<String> tcs = new TaskCompletionSource<String>();

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Each session is listed by its DescriptionWithDate label, and "No, crear
                        // una nueva" is the cancel button. The result is the tapped label, the
                        // cancel text, or null.
                        String action = await DisplayActionSheet("¿Desea reutilizar alguna sesión?", "No, crear una nueva", null, listSessions.Select(d => d.DescriptionWithDate).ToArray());
                        tcs.SetResult(action);
                    });

                    var selectedAction = await tcs.Task;
                    // Both null and the cancel text fall to the else branch and create a new
                    // session.
                    if (selectedAction != null && selectedAction != "No, crear una nueva")
                    {
                        foreach (DTOSessionLite session in listSessions)
                        {
                            // Sessions are matched by label, so the first session with the chosen
                            // label is used. The loop stops at that session whether or not
                            // validation succeeds; if validation returns false, doneLogin stays
                            // false and the error alert is shown.
                            if (selectedAction == session.DescriptionWithDate)
                            {
                                if (await user.validateMD5IdentifierWithIdDeviceWSAsync(this.eEmail.Text, MD5Utils.getHash(this.ePassword.Text), session.Identifier, idDevice, NewDescription))
                                {
                                    //Do Login
                                    doneLogin = await user.doLoginAsync(eEmail.Text, ePassword.Text, NewDescription, firebase.Token, idDevice, false, session.Identifier);
                                    break;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        //Do Login
                        doneLogin = await user.doLoginAsync(eEmail.Text, ePassword.Text, NewDescription, firebase.Token, idDevice, true, null);
                    }
                }
                else
                {
                    //Do Login
                    doneLogin = await user.doLoginAsync(eEmail.Text, ePassword.Text, NewDescription, firebase.Token, idDevice, true, null);
                }

                if (doneLogin)
                {
                    //Get user login to send the message to the app manager
                    Users userGetData = new Users(null);
                    // Reads the locally stored registration; its User, Password, Name and Surname
                    // feed the Login notice sent to the manager service.
                    DTOUserRegistration dtoUser = await userGetData.getUserLocalAsync(true);
                    WebServiceWebManager managerService = new WebServiceWebManager();
                    await managerService.SendDataToManager(dtoUser.User, dtoUser.Password, ETypeMessageManager.Login, "Ha realizado un inicio de sesión el usuario: " + dtoUser.Name + " " + dtoUser.Surname);

                    //All is ok, go to the next page.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Replacing MainPage swaps this page out of the app's root, while the
                        // finally block still queues its restoration.
                        Application.Current.MainPage = new PageInit();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await this.DisplayAlert("Mensaje de error", "Ha ocurrido un error durante el login", "Cerrar");
                    });
                }
            }
            catch (WSException ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (ex.Message == "User is not valid")
                    {
                        await this.DisplayAlert("Mensaje de error", "El usuario o la contraseña son incorrectos.", "Cerrar");
                    }
                    else if (ex.Message == "It has not been possible connect to license server")
                    {
                        await this.DisplayAlert("Mensaje de error", "No tiene conexión a internet para realizar el login, o bien no se ha podido conectar al servidor de licencias, pruebe de nuevo pasados unos minutos.", "Cerrar");
                    }
                    else
                    {
                        await this.DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al intentar realizar el login: " + ex.Message, "Cerrar");
                    }
                });
            }
            catch (Exception ex)
            {
                // Any other exception is reported with its raw message, and the finally block
                // below still restores the form.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlert("Mensaje de error", "Ha ocurrido el siguiente error al intentar realizar el login: " + ex.Message, "Cerrar");
                });
            }
            finally
            {
                //marks mobile's UI available
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Reverses every busy-state change, including adding back the toolbar item
                    // removed at the start, so the form is usable again after any failure.
                    this.IsEnabled = true;
                    NavigationPage.SetHasBackButton(this, true);

                    ToolbarItems.Add(tiLogin);
                    eEmail.IsVisible = true;
                    ePassword.IsVisible = true;
                    btPasswordRecovery.IsVisible = true;
                    btLogin.IsVisible = true;
                    btPassView.IsVisible = true;
                    aiProgress.IsVisible = false;
                });
            }

        }

    }
}
