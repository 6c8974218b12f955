/*
 * Collects a new user's registration data, checks it in a fixed order and sends it to a Users
 * client for registration. The constructor chains the entries' Completed events so that Enter
 * moves focus from field to field. It also wires the question picker, the two show-password
 * buttons and a notice shown once about the email. BtRegister_Clicked runs the checks and disables
 * the inputs, then calls CheckQuestion to build _idQuestion from the picker text and the email. It
 * hashes the password, question id and answer into a DTOUserRegistration, and on success reports
 * to the manager web service and replaces the main page with a login page.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.core.exceptions;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.utils.crypt;
using es.talsaro.utils.validate;
using dranonix;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace es.talsaro.pgamobile.v2.ui
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageRegister : ContentPage
	{
		/// <summary>
		/// Set only by CheckQuestion, to the email plus a ":n" suffix or to an empty string, and
		/// read once when the DTO is filled.
		/// </summary>
		private string _idQuestion;
		/// <summary>
		/// Each counter holds 0 while its entry masks the text and 1 while it shows it, and each
		/// click flips it.
		/// </summary>
		private int seePass;
		private int seeRePass;
		/// <summary>
		/// Becomes true once the email notice has been shown, so it appears only on the first focus
		/// of eEmail in this page instance.
		/// </summary>
		private bool displayAlertMessageMail;
		/// <summary>
		/// Used only after a successful registration, to report it.
		/// </summary>
		private WebServiceWebManager ws;

		public PageRegister()
		{
			InitializeComponent();
			//---------------------------------------
			eName.Focus();
			// From the email entry, focus goes to the picker, and choosing a question reveals
			// eQuestion; the last password entry hands focus to the privacy-text button.
			eName.Completed += (s, e) => { eSurnames.Focus(); };
			eSurnames.Completed += (s, e) => { ePhone.Focus(); };
			ePhone.Completed += (s, e) => { eEmail.Focus(); };
			eEmail.Completed += (s, e) => { pkQuestion.Focus(); };
			eQuestion.Completed += (s, e) => { ePassword.Focus(); };
			ePassword.Completed += (s, e) => { eRepassword.Focus(); };
			eRepassword.Completed += (s, e) => { btTextLOPD.Focus(); };
			tiRegister.Clicked += BtRegister_Clicked;
			btTextLOPD.Clicked += BtTextLOPD_Clicked;

			//---------------------------------------
			_idQuestion = "";
			seePass = 0;
			seeRePass = 0;
			displayAlertMessageMail = false;
			//---------------------------------------
			pkQuestion.SelectedIndexChanged += PkQuestion_SelectedIndexChanged;
			btPassView.Clicked += BtPassView_Clicked;
			btRePassView.Clicked += BtRePassView_Clicked;
			eEmail.Focused += EEmail_Focused;
			//---------------------------------------
			ws = new WebServiceWebManager();
		}

		#region "EVENTS"
		private async void EEmail_Focused(object sender, FocusEventArgs e)
		{
			// The flag is set before the alert is awaited, so a second focus event while the alert
			// is open does not show it again.
			if (!displayAlertMessageMail)
			{
				displayAlertMessageMail = true;
				await DisplayAlert("Mensaje de información", "Estimado cliente, aprovechamos para recordarle que la cuenta de correo debe ser real y propia, ya que, será con la que se realice el acceso en el programa BELLATIX Mobile y no será posible modificarla más tarde.", "Aceptar");
			}
		}

		private void BtPassView_Clicked(object sender, EventArgs e)
		{
			// The first click unmasks the password and sets one glyph; the next click masks it
			// again with the other glyph. Both branches read the DefaultColor and FontForPlaftform
			// application resources.
			if (seePass == 0)
			{
				btPassView.ImageSource = new FontImageSource() { Glyph = "\uF070", Color = (Color)Application.Current.Resources["DefaultColor"], FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["FontForPlaftform"] };
				seePass = 1;
				ePassword.IsPassword = false;
			}
			else
			{
				btPassView.ImageSource = new FontImageSource() { Glyph = "\uF06E", Color = (Color)Application.Current.Resources["DefaultColor"], FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["FontForPlaftform"] };
				seePass = 0;
				ePassword.IsPassword = true;
			}
		}

		private void BtRePassView_Clicked(object sender, EventArgs e)
		{
			// Same toggle as BtPassView_Clicked, applied to the repeat-password entry with its own
			// counter.
			if (seeRePass == 0)
			{
				btRePassView.ImageSource = new FontImageSource() { Glyph = "\uF070", Color = (Color)Application.Current.Resources["DefaultColor"], FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["FontForPlaftform"] };
				seeRePass = 1;
				eRepassword.IsPassword = false;
			}
			else
			{
				btRePassView.ImageSource = new FontImageSource() { Glyph = "\uF06E", Color = (Color)Application.Current.Resources["DefaultColor"], FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["FontForPlaftform"] };
				seeRePass = 0;
				eRepassword.IsPassword = true;
			}
		}
		private void PkQuestion_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The answer entry stays hidden until a question is picked, and nothing here hides it
			// again.
			eQuestion.IsVisible = true;
			eQuestion.Focus();
		}

		private void BtTextLOPD_Clicked(object sender, EventArgs e)
		{
			PageDataPrivacy page = new PageDataPrivacy();
			// The push is not awaited, and the privacy page is stacked on this page's navigation.
			Navigation.PushAsync(page);
		}

		//--------------------------------------------------------------
		// F U N C T I O N S 
		//--------------------------------------------------------------

		private async void BtRegister_Clicked(object sender, EventArgs e)
		{
			// The checks run in this order: a question is chosen, all texts are filled, then
			// phone, email, matching passwords and the privacy switch. The first check that fails
			// shows its own alert and stops the registration.
			if (pkQuestion.SelectedItem != null)
			{
				if (ValidateData.VerifyText(eName.Text, eSurnames.Text, eEmail.Text, ePhone.Text, eQuestion.Text, ePassword.Text, eRepassword.Text))
				{
					if (ValidateData.verifyPhoneNumber(ePhone.Text))
					{
						if (ValidateData.verifyEmail(eEmail.Text))
						{
							if (ValidateData.verifyTwoPassword(ePassword.Text, eRepassword.Text))
							{
								if (sCheckLOPD.IsToggled)
								{
									try
									{
										// The inputs are disabled and the spinner is shown during
										// the network call, and the finally block restores them
										// however the try block ends.
										eName.IsEnabled = false;
										eSurnames.IsEnabled = false;
										eEmail.IsEnabled = false;
										ePhone.IsEnabled = false;
										ePassword.IsEnabled = false;
										eRepassword.IsEnabled = false;
										eQuestion.IsEnabled = false;
										aiProgress.IsVisible = true;

										//Comprobamos la pregunta seleccionada y asignamos un id
										CheckQuestion();
										//Instanciamos el objeto de Usuario para poder registrarnos a nivel Cloud y ecnriptamos la contraseña y la respuesta de seguridad
										DTOUserRegistration user = new DTOUserRegistration();
										user.User = eEmail.Text;
										// The password, question id and answer go through
										// MD5Utils.getHash before they are put on the DTO, while
										// name, surname and phone are sent as typed.
										user.Password = MD5Utils.getHash(ePassword.Text);
										user.Name = eName.Text;
										user.Surname = eSurnames.Text;
										user.Phone = ePhone.Text;
										user.IdSecurityQuestion = MD5Utils.getHash(_idQuestion);
										user.AnswerSecurityQuestion = MD5Utils.getHash(eQuestion.Text);
										Users userClient = new Users(null);
										//Hacemos la llamada a la API para poder registrarnos online
										if (await userClient.doRegistrationAndInsertUserAsync(user))
										{
											await DisplayAlert("Mensaje de confirmación", "El registro se ha completado con éxito, a continuación pulse en aceptar y será redirigido al menú principal de la app.", "Aceptar");
											// The login page receives the password as typed in the
											// entry, while the manager report below sends the
											// hashed value held in user.Password.
											PageLogin page = new PageLogin(eEmail.Text, ePassword.Text);
											await ws.SendDataToManager(user.User, user.Password, ETypeMessageManager.Register, "Usuario registrado. Nombre: " + user.Name +" "+user.Surname+ "  Teléfono:"+user.Phone);
											// Setting a new NavigationPage as MainPage replaces
											// the whole navigation stack, so the form cannot be
											// reached with Back.
											App.Current.MainPage = new NavigationPage(page);
										}
										else
											await DisplayAlert("Mensaje de ayuda", "Ha ocurrido un error al crear su usuario, intentelo de nuevo.", "Cerrar");
									}
									catch (WSException exc)
									{
										// Only WSException is caught here, and its message is
										// shown as it is.
										await DisplayAlert("Mensaje de error", exc.Message, "Cerrar");
									}
									finally
									{
										eName.IsEnabled = true;
										eSurnames.IsEnabled = true;
										eEmail.IsEnabled = true;
										ePhone.IsEnabled = true;
										ePassword.IsEnabled = true;
										eRepassword.IsEnabled = true;
										eQuestion.IsEnabled = true;
										aiProgress.IsVisible = false;
									}
								}
								else
								{
									await DisplayAlert("Mensaje de ayuda", "Debe aceptar la pólitica de privacidad de datos.", "Cerrar");
								}
							}
							else
							{
								await DisplayAlert("Mensaje de ayuda", "Las contraseñas tienen que coincidir y tener un mínimo 8 carácteres. Además deben contener como mínimo: 1 letra mayúscula, 1 letra minúscula, 1 número y un carácter especial (por ejemplo: ? )", "Cerrar");
							}
						}
						else
						{
							await DisplayAlert("Mensaje de ayuda", "No ha introducido una cuenta de email válida.", "Cerrar");
						}
					}
					else
					{
						await DisplayAlert("Mensaje de ayuda", "No ha introducido un número de teléfono válido. Escríbalo como este ejemplo: 666000666", "Cerrar");
					}
				}
				else
				{
					await DisplayAlert("Mensaje de ayuda", "Todos los campos son obligatorios, por favor revise el formulario", "Cerrar");
				}
			}
			else
			{
				await DisplayAlert("Mensaje de ayuda", "Debe seleccionar una pregunta de seguridad.", "Cerrar");
			}
		}
		/// <summary>
		/// Maps the selected picker text to an id built from the current email and a numeric
		/// suffix. No selection, or text that matches none of the three cases, gives an empty id.
		/// The case labels must match the picker items character for character, including accents
		/// and question marks.
		/// </summary>
		public void CheckQuestion()
		{
			var selindex = pkQuestion.SelectedItem as string;
			if (selindex != null)
			{
				switch (selindex)
				{
					case "¿En que ciudad naciste?":
						_idQuestion = eEmail.Text + ":1";
						break;
					case "¿Cual es tu año de nacimiento?":
						_idQuestion = eEmail.Text + ":2";
						break;
					case "¿Nombre de la primera mascota?":
						_idQuestion = eEmail.Text + ":3";
						break;
					default:
						_idQuestion = "";
						break;
				}
			}
			else
			{
				_idQuestion = "";
			}
		}
		//--------------------------------------------------------------
		#endregion 
	}
}
