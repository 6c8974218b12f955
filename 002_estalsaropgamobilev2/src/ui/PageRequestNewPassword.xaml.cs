/*
 * A password-recovery page whose action depends on a picker. Index 0 asks for a reset token using
 * the email address plus a security question and answer. Index 1 submits the token with a new
 * password. Any other index opens a support email. The picker's change handler shows one of two
 * input groups. The send button validates the fields for the current index and then calls Users.
 * Every validation or service failure is raised as an exception and shown in one alert.
 */
using System;
using Xamarin.Forms.Xaml;

using es.talsaro.pgamobile.v2.core;

namespace es.talsaro.pgamobile.v2.ui {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageRequestNewPassword : Xamarin.Forms.ContentPage {
        public PageRequestNewPassword() {
            InitializeComponent();

            // Handlers are attached before SelectedIndex is set to 0, so that assignment raises
            // SelectedIndexChanged and the page opens with the slNo group showing.
            btSend.Clicked += BtSend_Clicked;
            eToken.Unfocused += EToken_Unfocused;
            pSelectOption.SelectedIndexChanged += pSelectOption_SelectedIndexChanged;
            pSelectOption.SelectedIndex = 0;
        }

        /// <summary>
        /// Uppercases the token when the field loses focus. Empty or whitespace-only text is left
        /// untouched.
        /// </summary>
        private void EToken_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e) {
            if (!String.IsNullOrWhiteSpace(eToken.Text)) {
                eToken.Text = eToken.Text.ToUpper();
            }
        }

        /// <summary>
        /// m is the picker index. The email checks run for every index. Index 0 adds the question
        /// and answer checks, index 1 adds the token and password checks, and any other index
        /// checks only the email. The first failure throws, and BtSend_Clicked shows its message.
        /// </summary>
        private void validateForm(int m) {
            if (String.IsNullOrWhiteSpace(eEMail.Text))
                throw new Exception("Debe escribir una dirección de email válida");

            if (!es.talsaro.utils.validate.ValidateData.verifyEmail(eEMail.Text))
                throw new Exception("La dirección de email debe tener un formato válido");

            if (m == 0) {
                if (pkQuestion.SelectedIndex < 0)
                    throw new Exception("Debe seleccionar su pregunta de seguridad");

                if (String.IsNullOrWhiteSpace(eAnswer.Text))
                    throw new Exception("Debe escribir su respuesta a la pregunta de seguridad que ha escogido.");
            } else if (m == 1) {
                if (String.IsNullOrWhiteSpace(eToken.Text))
                    throw new Exception("Debe insertar el código que ha recibido en su cuenta de correo electrónico (revise su carpeta de SPAM)");

                if (String.IsNullOrWhiteSpace(eNewPassword.Text))
                    throw new Exception("Debe escribir su nueva contraseña");

                if (String.IsNullOrWhiteSpace(eNewPassword2.Text))
                    throw new Exception("Debe confirmar la contraseña");

                if (!es.talsaro.utils.validate.ValidateData.verifyTwoPassword(eNewPassword.Text, eNewPassword2.Text))
                    throw new Exception("Las contraseñas tienen que coincidir y tener un mínimo 8 carácteres. Además deben contener como mínimo: 1 letra mayúscula, 1 letra minúscula, 1 número y un carácter especial (por ejemplo: ? )");
            }
        }

        private async void BtSend_Clicked(object sender, EventArgs e) {
            try {
                // Hacemos una petición de solicitud de cambio de password
                Users user = new Users(null);
                // Validation runs before any branch, so even the support-email option needs a
                // valid address.
                validateForm(pSelectOption.SelectedIndex);

                // The picker index is zero-based but is sent one-based, so the first question
                // (index 0) goes to the service as 1.
                if (pSelectOption.SelectedIndex == 0) {
                    // Se solicita el token para poder cambiar el password
                    await user.requestTokenFromChangePassword(eEMail.Text, pkQuestion.SelectedIndex + 1, eAnswer.Text);
                    // This is reached only if the token request did not throw. Moving to index 1
                    // fires the change handler, which swaps in the slYes group for entering the
                    // token.
                    pSelectOption.SelectedIndex = 1;
                } else if (pSelectOption.SelectedIndex == 1) {
                    // Realizamos el cambio de password
                    if (await user.requestNewPasswordAsync(eEMail.Text, eToken.Text, eNewPassword.Text)) {
                        // Replaces the application's root page rather than pushing, so the new
                        // navigation stack starts at the login page. That page receives the email
                        // and the new password.
                        Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(new PageLogin(eEMail.Text, eNewPassword.Text));
                    } else {
                        // A false result becomes an exception so it reaches the same alert as
                        // validation errors.
                        throw new Exception("No ha sido posible crear un nuevo password para su cuenta");
                    }
                } else {
                    String subject = "Recuperación de contraseña: " + eEMail.Text + " - PGA Software Mobile";
                    String body = "Solicitud de asistencia para recuperar la contraseña de la cuenta: " + eEMail.Text;
                    String emailReciver = "soporte@helpdesk.example";

                    Uri uri = new Uri("mailto:" + emailReciver + "?subject=" + subject + "&body=" + body);
                    Xamarin.Forms.Device.OpenUri(uri);
                }
            } catch (Exception ex) {
                // Shows the message of any exception raised above, including validation and
                // service failures.
                await DisplayAlert("Mensaje de ayuda", ex.Message, "Cerrar");
            }
        }

        /// <summary>
        /// Maps picker index to display mode with an offset: 0 gives mode 1, 1 gives mode 2, and
        /// anything else gives mode 0.
        /// </summary>
        private void pSelectOption_SelectedIndexChanged(object sender, EventArgs e) {
            if(pSelectOption.SelectedIndex == 0) {
                // No
                setMode(1);
            } else if(pSelectOption.SelectedIndex == 1) {
                // Si
                setMode(2);
            } else {
                setMode(0);
            }
        }

        /// <summary>
        /// Mode 1 shows only slNo, mode 2 shows only slYes, and any other value hides both groups.
        /// </summary>
        private void setMode(int m) {
            switch (m) {
                case 1:
                    slNo.IsVisible = true;
                    slYes.IsVisible = false;
                    break;
                case 2:
                    slNo.IsVisible = false;
                    slYes.IsVisible = true;
                    break;
                default:
                    slNo.IsVisible = false;
                    slYes.IsVisible = false;
                    break;
            }
        }
    }
}
