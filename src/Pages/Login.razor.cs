/*
 * Runs the point-of-sale login page as a Blazor component whose markup is built in code.
 * Initialisation reads the numpad preference and device name from browser local storage, starts
 * connectivity monitoring, loads company branding, and then sets IsRender so the banner gives way
 * to the login form. Login, re-login and the device-rename permission check each copy DeviceInfo
 * into credentials before calling AuthService. Failures set Message and the dialog flags that
 * BuildRenderTree reads. Refresh is attached to the connectivity helper's OnConnect event during
 * initialisation and detached in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using PointOfSale.Shared.ViewModels;
using PointOfSale.Client.Shared.ViewModels;
using System.Text.RegularExpressions;
using System.Linq.Expressions;
using PointOfSale.Client.Auth;
using PointOfSale.Client.Helpers;
using Blazored.LocalStorage;
using PointOfSale.Client.Services;
using Blazored.Toast.Services;

namespace PointOfSale.Client.Pages
{
	/// <summary>
	/// Rendered inside Shared.EmptyLayout at /Login; IDisposable lets Dispose detach Refresh from
	/// the connectivity helper's event.
	/// </summary>
	[Layout(typeof(Shared.EmptyLayout))]
	[Route("/Login")]
	public class Login : ComponentBase, IDisposable
	{

		#region Injections
		[Inject] 
		public AuthService authService { get; set; } = default!;
		[Inject]
		public NavigationManager navigationManager { get; set; } = default!;
		[Inject]
		public CompanyService CompanyService { get; set; } = default!;
		[Inject]
		public DictionaryService DictionaryService { get; set; } = default!;
		[Inject]
		public ILocalStorageService localStorageService { get; set; }	= default!;
		[Inject]
		public IToastService toastService { get; set; } = default!;
		[Inject]
		public ConnectivityHelper _ConnectivityHelper { get; set; } = default!;
		[Inject]
		public HelperMethods _HelperMethods { get; set; } = default!;
		[Inject]
		public SignalrConnectionHelper _SignalrConnectionHelper { get; set; } = default!;
		#endregion

		#region Variables
		/// <summary>
		/// Model of the EditForm; Id and Password are edited by the text boxes, numpad and
		/// on-screen keyboard, and DeviceInfo is overwritten from the page's DeviceInfo before
		/// every auth call.
		/// </summary>
		public userAuth credentials { get; set; } = new userAuth();
		/// <summary>
		/// Kept non-null by CheckConnectivity, which falls back to an empty CompanyView on a null
		/// result or an exception.
		/// </summary>
		public CompanyView CompanyInfo { get; set; } = new CompanyView();

		/// <summary>
		/// Status text shown above the form; it is used as a dictionary key when displayed, and
		/// OpenPosShift can write it back through SuccessMessageChanged.
		/// </summary>
		public string Message { get; set; } = string.Empty;
		/// <summary>
		/// Device name persisted under the local storage key "Machine"; it is shown in the form and
		/// sent with every login request.
		/// </summary>
		public string DeviceInfo { get; set; } = string.Empty;

		/// <summary>
		/// Edit buffer for the configuration dialog, so typing there leaves DeviceInfo untouched
		/// until ConfirmSetDeviceInfo copies it back; Cancel simply discards it.
		/// </summary>
		public string TempDeviceInfo { get; set; } = string.Empty;

		/// <summary>
		/// Opened by HandleJsonException when the server reports an active session; its Ok button
		/// calls HandleReLogin.
		/// </summary>
		public bool ShowSessionDialogBox { get; set; } = false;
		/// <summary>
		/// Shows the OpenPosShift component; set by ShowShiftOpeningBox after the user accepts the
		/// new-session prompt.
		/// </summary>
		public bool ShowCreateNewSessionDialogBox { get; set; } = false;
		/// <summary>
		/// Opened by HandleJsonException when the server reports that a new session can be opened.
		/// </summary>
		public bool ShowNewSessionDialogBox { get; set; } = false;
		/// <summary>
		/// Visibility of the on-screen keyboard that edits credentials.Password.
		/// </summary>
		public bool ShowKeyboard { get; set; } = false;
		public bool ShowPassword { get; set; } = false;
		public bool ShowSpinnerDialogBox { get; set; } = false;
		public bool ShowConfiguration { get; set; } = false;
		/// <summary>
		/// Visibility of the second on-screen keyboard, inside the configuration dialog, which
		/// edits TempDeviceInfo.
		/// </summary>
		public bool ShowKeyboardOnDevice { get; set; } = false;
		/// <summary>
		/// Persisted under "NumPadIsOpen" so the choice survives a reload; it also tightens the
		/// machine-info margin when true.
		/// </summary>
		public bool ShowNumPad { get; set; } = false;
		/// <summary>
		/// Chooses which credential field the numpad writes to; clicks on the ID wrapper or text
		/// box set it true, and clicks on the password ones set it false.
		/// </summary>
		public bool IdIsSelected { get; set; } = true;
		/// <summary>
		/// Stays false until initialisation finishes, so only the banner shows; it is also passed
		/// to VersionControl as TriggerValidation.
		/// </summary>
		public bool IsRender { get; set; } = false;
		/// <summary>
		/// Drives the colour of the desktop icon: green when true, red when false.
		/// </summary>
		public bool OnlineWork { get; set; } = true;
		#endregion

		#region Component Logic

		/// <summary>
		/// Order matters: the storage reads come first, so DeviceInfo is known before the new
		/// credentials object is built. LoginPageTracking is set before monitoring starts. If any
		/// step throws, OnlineWork is forced false, an error toast is shown, and IsRender stays
		/// false, so the page keeps showing the banner.
		/// </summary>
		protected override async Task OnInitializedAsync()
		{
			try
			{
				Console.WriteLine($"----------------Initialize Login page----------------------");

				await GetNumpadInfo();
				await GetDeviceInfo();

				_ConnectivityHelper.LoginPageTracking = true;
				_ConnectivityHelper.StartMonitoringInternetState();

				await CheckConnectivity();

				// Replaces the initial model and stamps it with the stored device name; the form
				// is not rendered yet, so no typed input is lost.
				credentials = new();
				credentials.DeviceInfo = DeviceInfo;
				// Subscribes only after the first connectivity check has finished; Dispose removes
				// the same handler.
				_ConnectivityHelper.OnConnect += Refresh;

				// Keeps the banner branch of BuildRenderTree on screen for at least 850 ms before
				// the form replaces it.
				await Task.Delay(850);

				IsRender = true;
			}
			catch (Exception ex)
			{
				WriteErrorInConsole.WriteToConsole("OnInitializedAsync", "Login.razor.cs", ex.Message, ex.InnerException!);

				OnlineWork = false;
				toastService.ShowError(DictionaryService.ChosenDictionary.GetValueOrDefault("Unhandled Excepetion: Please Contact IT Departmant"));
			}
		}
		/// <summary>
		/// Sets OnlineWork from the helper, then fetches company branding. A null result becomes an
		/// empty CompanyView, and any exception also leaves an empty one. If the connectivity check
		/// itself throws, OnlineWork keeps its previous value.
		/// </summary>
		private async Task CheckConnectivity()
		{
			try
			{
				OnlineWork = await _HelperMethods.IsConnectedToInternetAsync();

				authService.resetHttpHeaders();

				CompanyView brand = await CompanyService.GetCompanyInfo();
				CompanyInfo = brand ?? new();
			}
			catch (Exception)
			{
				CompanyInfo = new();
			}
		}

		/// <summary>
		/// On first use no key exists, so false is written; later loads then read back whatever
		/// ChangeNumpadInfo last stored.
		/// </summary>
		private async Task GetNumpadInfo()
		{
			// set local storage
			var containKey = await localStorageService.ContainKeyAsync("NumPadIsOpen");

			if (containKey is true)
			{
				ShowNumPad = await localStorageService.GetItemAsync<bool>("NumPadIsOpen");
			}
			else
			{
				ShowNumPad = false;
				await localStorageService.SetItemAsync("NumPadIsOpen", ShowNumPad);
			}
		}

		/// <summary>
		/// Shares the "Machine" key with ConfirmSetDeviceInfo. On first use a fixed default name is
		/// written, so the key always exists afterwards.
		/// </summary>
		private async Task GetDeviceInfo()
		{
			// set local storage
			string machineKey = "Machine";

			var containKey = await localStorageService.ContainKeyAsync(machineKey);

			if (containKey is true)
			{
				DeviceInfo = await localStorageService.GetItemAsync<string>(machineKey);
			}
			else
			{
				DeviceInfo = "GalneZa POS";
				await localStorageService.SetItemAsync(machineKey, DeviceInfo);
			}
		}

		/// <summary>
		/// Invoked by the connectivity helper rather than by a Blazor UI event. It re-checks
		/// connectivity instead of assuming the connection is up, then calls StateHasChanged
		/// explicitly to repaint the status icon.
		/// </summary>
		public async void Refresh()
		{
			OnlineWork = await _HelperMethods.IsConnectedToInternetAsync();

			StateHasChanged();
		}

		/// <summary>
		/// Detaches the handler added in OnInitializedAsync, so the helper no longer calls Refresh
		/// once the page is gone.
		/// </summary>
		public void Dispose() => _ConnectivityHelper.OnConnect -= Refresh;

		/// <summary>
		/// Reached only after CheckPOSNameChangePermission returns without throwing; it seeds the
		/// buffer with the current name before the dialog opens.
		/// </summary>
		private void SetDeviceInfo()
		{
			// only temporarily set (until user hit save button).
			TempDeviceInfo = DeviceInfo;
			ShowConfiguration = true;
		}

		/// <summary>
		/// Bound to onkeydown of the keyboard button in the configuration dialog. Both the main
		/// Enter key and the keypad Enter confirm; any other key is ignored.
		/// </summary>
		public async Task keyboardEnterClicked(KeyboardEventArgs e)
		{
			if (e.Code == "Enter" || e.Code == "NumpadEnter")
			{
				await ConfirmSetDeviceInfo();
			}
		}

		/// <summary>
		/// Persists under the same "Machine" key that GetDeviceInfo reads at startup.
		/// credentials.DeviceInfo is not touched here; the next auth call copies the new value in.
		/// </summary>
		private async Task ConfirmSetDeviceInfo()
		{
			// Actually set the value to the main property.
			DeviceInfo = new string(TempDeviceInfo.ToCharArray());
			await localStorageService.SetItemAsync("Machine", DeviceInfo);
			ShowConfiguration = false;
		}

		/// <summary>
		/// Stricter than HandleLogin: the ID must be all digits ("0123" passes, "12a" or " 12"
		/// fails) and the password must not be blank. A failed check throws a plain Exception
		/// carrying the localized text, which HandleException then shows as Message.
		/// </summary>
		public async Task CheckNameChangepermission()
		{
			try
			{

				if (string.IsNullOrEmpty(credentials.Id) || !Regex.IsMatch(credentials.Id, @"^\d+$")
					|| string.IsNullOrEmpty(credentials.Password) || string.IsNullOrWhiteSpace(credentials.Password))
				{
					throw new(DictionaryService.ChosenDictionary.GetValueOrDefault("Invalid Credentials"));
				}

				ShowSpinnerDialogBox = true;

				credentials.DeviceInfo = DeviceInfo;

				await authService.CheckPOSNameChangePermission(credentials);

				// Cleared before SetDeviceInfo so the configuration dialog is not hidden under the
				// spinner; the finally block clears it again on the failure paths.
				ShowSpinnerDialogBox = false;

				SetDeviceInfo();

			}
			catch (JsonException exc)
			{
				HandleJsonException(exc);
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
			finally
			{
				ShowSpinnerDialogBox = false;
			}
		}

		/// <summary>
		/// Only the ID is checked locally; an empty password still goes to the server. On success
		/// the helper records the device, the app navigates to the root, and tracking stops. If
		/// Login throws, neither step runs and LoginPageTracking stays true. Called by the form's
		/// OnValidSubmit and by HandleCreatedNewShift.
		/// </summary>
		public async Task HandleLogin()
		{
			try
			{

				if (string.IsNullOrEmpty(credentials.Id) || !Regex.IsMatch(credentials.Id, @"^\d+$"))
				{
					throw new(DictionaryService.ChosenDictionary.GetValueOrDefault("Invalid Credentials"));
				}

				ShowSpinnerDialogBox = true;
				credentials.DeviceInfo = DeviceInfo;

				await authService.Login(credentials);
				await _HelperMethods.SetDeviceInfo();

				// Client-side navigation without a full reload, and without replacing the history
				// entry.
				navigationManager.NavigateTo($"/", false, false);
				_ConnectivityHelper.LoginPageTracking = false;

			}
			catch (JsonException exc)
			{
				HandleJsonException(exc);
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
			finally
			{
				ShowSpinnerDialogBox = false;
			}
		}

		/// <summary>
		/// Called from the Ok button of the active-session dialog, which it closes first. No
		/// spinner is shown. Errors write Message directly instead of going through
		/// HandleJsonException, so the session dialogs are not reopened by a failed re-login.
		/// </summary>
		public async Task HandleReLogin()
		{
			try
			{
				ShowSessionDialogBox = false;

				if (string.IsNullOrEmpty(credentials.Id) || !Regex.IsMatch(credentials.Id, @"^\d+$"))
				{
					throw new(DictionaryService.ChosenDictionary.GetValueOrDefault("Invalid Credentials"));
				}


				credentials.DeviceInfo = DeviceInfo;
				await authService.ReLogin(credentials);

				navigationManager.NavigateTo($"/", false, false);
				_ConnectivityHelper.LoginPageTracking = false;
			}
			catch (JsonException exc)
			{
				// Uses ExceptionMessage rather than Message, unlike HandleJsonException.
				Message = exc.ExceptionMessage;
				Console.WriteLine(exc);
			}
			catch (Exception ex)
			{
				Message = ex.Message;
			}
		}

		#endregion
		#region Private Methods

		/// <summary>
		/// Updates the flag and persists it, so GetNumpadInfo restores the same state on the next
		/// load.
		/// </summary>
		private async Task ChangeNumpadInfo(bool newValue)
		{
			ShowNumPad = newValue;
			await localStorageService.SetItemAsync("NumPadIsOpen", newValue);
		}

		/// <summary>
		/// Appends to whichever field is selected; concatenating with a null Id gives just the key,
		/// so null plus "5" becomes "5".
		/// </summary>
		public void HandleNumKeyClicked(string Key)
		{
			if (IdIsSelected) { credentials.Id += Key; } else { credentials.Password += Key; }
		}
		/// <summary>
		/// Drops the last character of the selected field, for example "123" becomes "12"; a null
		/// or empty field is left unchanged.
		/// </summary>
		public void HandleBackSpaceClicked()
		{
			if (IdIsSelected && !string.IsNullOrEmpty(credentials.Id))
			{
				credentials.Id = credentials.Id.Remove(credentials.Id.Length - 1);
			}
			else if (!IdIsSelected && !string.IsNullOrEmpty(credentials.Password))
			{
				credentials.Password = credentials.Password.Remove(credentials.Password.Length - 1);
			}
		}
		/// <summary>
		/// Empties only the selected field; the other credential is kept.
		/// </summary>
		public void HandleClearClicked()
		{
			if (IdIsSelected) { credentials.Id = String.Empty; } else { credentials.Password = String.Empty; }
		}
		/// <summary>
		/// Swaps the "open new session?" prompt for the OpenPosShift component.
		/// </summary>
		public void ShowShiftOpeningBox()
		{
			ShowNewSessionDialogBox = false;
			ShowCreateNewSessionDialogBox = true;
		}
		/// <summary>
		/// OpenPosShift's TryLogin callback supplies the credentials it used; copying them back and
		/// calling HandleLogin reruns the full login path, including the ID check and navigation.
		/// </summary>
		private async Task HandleCreatedNewShift(userAuth Auth)
		{
			credentials.Id = Auth.Id;
			credentials.Password = Auth.Password;
			await HandleLogin();
		}

		/// <summary>
		/// The exception's flags decide which follow-up dialog opens: IsSessionActive opens the
		/// re-login prompt and CanOpenNewSession opens the new-shift prompt. StateHasChanged
		/// repaints immediately, in the middle of the calling handler.
		/// </summary>
		private void HandleJsonException(JsonException ex)
		{
			Message = ex.Message;
			ShowSessionDialogBox = ex.IsSessionActive;
			ShowNewSessionDialogBox = ex.CanOpenNewSession;
			ShowSpinnerDialogBox = false;

			StateHasChanged();
		}
		private void HandleException(Exception e)
		{
			// A failed browser fetch surfaces as an exception whose text contains "TypeError:
			// Failed to fetch" and shows the network message; any other error shows its own text.
			if (e.Message.Contains("TypeError: Failed to fetch"))
			{
				Message = DictionaryService.ChosenDictionary.GetValueOrDefault("Server is unavailable due to the absence of network connectivity.");
			}
			else
			{
				Message = e.Message;
			}

			// Logged in its raw form even when the displayed message is the localized network
			// text.
			Console.WriteLine($" Handle Exception : {e.Message}");
			ShowSpinnerDialogBox = false;

			StateHasChanged();
		}

		/// <summary>
		/// Only flips the dictionary's language; IsEnglish is read on every render for RTL classes,
		/// image suffixes and toast position.
		/// </summary>
		public void HandleLanguageChange() => DictionaryService.ChangeLanguage();

		#endregion

		#region Render

		/// <summary>
		/// Blazor's diffing matches nodes by these sequence numbers, so each call site keeps a
		/// fixed, increasing number; reusing a number at another site would mis-pair nodes between
		/// renders. The main container holds the language toggle, then either the form or the
		/// banner, then the company logo block. The toasts, keyboard, dialogs, spinner and shift
		/// opener follow as siblings.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "login-container expand-animation");

			builder.OpenElement(3, "div");
			// The RTL class is added whenever the chosen dictionary is not English.
			builder.AddAttribute(4, "class", "login-form " + (!DictionaryService.IsEnglish ? "RTL" : ""));

			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", "language-button-wrapper");
			builder.OpenComponent<Components.LanguageButton>(9);
			builder.AddAttribute(10, "IsChecked", !DictionaryService.IsEnglish);
			builder.AddAttribute(11, "Change", EventCallback.Factory.Create(this, HandleLanguageChange));
			builder.AddAttribute(12, "ShowToolTip", false);
			builder.CloseComponent();
			builder.CloseElement();

			// Chooses between the login form (after initialisation) and the banner image; both
			// branches use the same language suffix rule.
			if (IsRender)
			{
				builder.OpenElement(13, "div");
				builder.AddAttribute(14, "class", "Image-div");
				builder.OpenElement(16, "img");
				builder.AddAttribute(17, "src", "/Images/galnezaPos" + (!DictionaryService.IsEnglish ? "-ar" : "-en") + ".png");
				builder.AddAttribute(18, "alt", "Quavoto POS");
				builder.CloseElement();
				builder.CloseElement();

				// OnValidSubmit runs HandleLogin only after the DataAnnotationsValidator inside
				// the form passes; the EditContext passed to the child content is not used.
				builder.OpenComponent<EditForm>(20);
				builder.AddAttribute(21, "Model", credentials);
				builder.AddAttribute(22, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleLogin));
				builder.AddAttribute(23, "ChildContent", (RenderFragment<EditContext>)(context => RenderLoginForm));
				builder.CloseComponent();
			}
			else
			{
				builder.OpenElement(127, "div");
				builder.AddAttribute(128, "class", "Image-div");
				builder.OpenElement(130, "img");
				builder.AddAttribute(131, "src", "/Images/galneza-bannerV2" + (!DictionaryService.IsEnglish ? "-ar" : "-en") + ".png");
				builder.AddAttribute(132, "alt", "Quavoto POS");
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.OpenElement(134, "div");
			builder.AddAttribute(135, "class", "CompanyLogo");

			// A null CompanyInfo or a null Base64Logo counts as no logo, and the image is added
			// only when both checks are true.
			bool logoExists = CompanyInfo?.LogoExists ?? false;
			bool logoIsValid = _HelperMethods.IsValidbase64(CompanyInfo?.Base64Logo ?? string.Empty);
			if (logoExists & logoIsValid)
			{
				builder.OpenElement(137, "img");
				builder.AddAttribute(138, "class", "no-show");
				builder.AddAttribute(139, "src", CompanyInfo!.Base64Logo);
				builder.AddAttribute(140, "alt", "POS Client");
				builder.CloseElement();
			}

			builder.OpenElement(142, "h2");
			builder.AddAttribute(143, "class", "responsive-text");
			builder.AddContent(145, DictionaryService.ChosenDictionary.GetValueOrDefault("Powered By"));
			builder.AddMarkupContent(146, " <img src=\"/Images/GarrerelLogo.png\" alt=\"Dalsavio Tech\">");
			builder.CloseElement();

			builder.OpenElement(148, "p");
			builder.AddAttribute(149, "class", "responsive-text no-show");
			builder.OpenElement(151, "a");
			builder.AddAttribute(152, "href", "https://garrerel.example/");
			builder.AddAttribute(153, "target", "_blank");
			builder.AddContent(155, DictionaryService.ChosenDictionary.GetValueOrDefault("Visit"));
			builder.AddContent(156, " Garrerel.example!");
			builder.CloseElement();
			builder.CloseElement();

			// These three closes end the CompanyLogo div, the login-form div and the outer
			// container, in that order.
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenComponent<Blazored.Toast.BlazoredToasts>(158);
			// Toasts sit at the top right for English and at the top left otherwise, matching the
			// reading direction.
			builder.AddAttribute(159, "Position", DictionaryService.IsEnglish ? Blazored.Toast.Configuration.ToastPosition.TopRight : Blazored.Toast.Configuration.ToastPosition.TopLeft);
			builder.AddAttribute(160, "Timeout", 8);
			builder.AddAttribute(161, "ShowProgressBar", true);
			builder.AddAttribute(162, "PauseProgressOnHover", true);
			builder.AddAttribute(163, "IconType", Blazored.Toast.Configuration.IconType.FontAwesome);
			builder.AddAttribute(164, "SuccessClass", "success-toast-override");
			builder.AddAttribute(165, "SuccessIcon", "fa fa-thumbs-up");
			builder.AddAttribute(166, "WarningIcon", "fa fa-exclamation-triangle");
			builder.AddAttribute(167, "ErrorIcon", "fa fa-bug");
			builder.AddAttribute(168, "ShowCloseButton", true);
			builder.CloseComponent();

			// Two-way binding to credentials.Password, so text typed on the on-screen keyboard
			// lands in the same field the password box shows.
			builder.OpenComponent<Components.Keyboard>(170);
			builder.AddAttribute(171, "Visible", ShowKeyboard);
			builder.AddAttribute(172, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowKeyboard = value));
			builder.AddAttribute(173, "Value", credentials.Password);
			builder.AddAttribute(174, "ValueChanged", EventCallback.Factory.Create<string>(this, value => credentials.Password = value));
			builder.CloseComponent();

			builder.OpenComponent<Components.VersionControl>(176);
			builder.AddAttribute(177, "TriggerValidation", IsRender);
			builder.CloseComponent();

			// Each dialog's Visible flag is bound two-way, so closing a dialog through its close
			// icon also resets the flag that opened it.
			builder.OpenComponent<Syncfusion.Blazor.Popups.SfDialog>(179);
			builder.AddAttribute(180, "IsModal", true);
			builder.AddAttribute(181, "Width", "570px");
			builder.AddAttribute(182, "ShowCloseIcon", true);
			builder.AddAttribute(183, "EnableRtl", !DictionaryService.IsEnglish);
			builder.AddAttribute(184, "Visible", ShowSessionDialogBox);
			builder.AddAttribute(185, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowSessionDialogBox = value));
			builder.AddAttribute(186, "ChildContent", (RenderFragment)RenderSessionDialog);
			builder.CloseComponent();

			builder.OpenComponent<Syncfusion.Blazor.Popups.SfDialog>(213);
			builder.AddAttribute(214, "IsModal", true);
			builder.AddAttribute(215, "Width", "570px");
			builder.AddAttribute(216, "ShowCloseIcon", true);
			builder.AddAttribute(217, "EnableRtl", !DictionaryService.IsEnglish);
			builder.AddAttribute(218, "Visible", ShowNewSessionDialogBox);
			builder.AddAttribute(219, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowNewSessionDialogBox = value));
			builder.AddAttribute(220, "ChildContent", (RenderFragment)RenderNewSessionDialog);
			builder.CloseComponent();

			builder.OpenComponent<Syncfusion.Blazor.Popups.SfDialog>(247);
			builder.AddAttribute(248, "IsModal", true);
			builder.AddAttribute(249, "Width", "570px");
			// This dialog has no close icon, so it can only be closed through its Cancel or Ok
			// buttons.
			builder.AddAttribute(250, "ShowCloseIcon", false);
			builder.AddAttribute(251, "EnableRtl", !DictionaryService.IsEnglish);
			builder.AddAttribute(252, "Visible", ShowConfiguration);
			builder.AddAttribute(253, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowConfiguration = value));
			builder.AddAttribute(254, "ChildContent", (RenderFragment)RenderConfigurationDialog);
			builder.CloseComponent();

			// Shown while a permission check or login request is in flight; the handlers and
			// finally blocks clear it.
			builder.OpenComponent<Components.PosSpinnerDialogBox>(311);
			builder.AddAttribute(312, "Message", DictionaryService.ChosenDictionary.GetValueOrDefault("Checking Credentials"));
			builder.AddAttribute(313, "ShowSpinner", ShowSpinnerDialogBox);
			builder.AddAttribute(314, "ShowSpinnerChanged", EventCallback.Factory.Create<bool>(this, value => ShowSpinnerDialogBox = value));
			builder.CloseComponent();

			// Receives the current credentials and device name, and can overwrite Message through
			// SuccessMessageChanged; TryLogin leads back into HandleLogin.
			builder.OpenComponent<Components.OpenPosShift>(316);
			builder.AddAttribute(317, "TryLogin", EventCallback.Factory.Create<userAuth>(this, HandleCreatedNewShift));
			builder.AddAttribute(318, "Id", credentials.Id);
			builder.AddAttribute(319, "Password", credentials.Password);
			builder.AddAttribute(320, "DeviceInfo", credentials.DeviceInfo);
			builder.AddAttribute(321, "SuccessMessage", Message);
			builder.AddAttribute(322, "SuccessMessageChanged", EventCallback.Factory.Create<string>(this, value => Message = value));
			builder.AddAttribute(323, "Visibility", ShowCreateNewSessionDialogBox);
			builder.AddAttribute(324, "VisibilityChanged", EventCallback.Factory.Create<bool>(this, value => ShowCreateNewSessionDialogBox = value));
			builder.CloseComponent();

			builder.AddMarkupContent(326, "<style>\n     form {\n         display: flex;\n         flex-direction: column;\n         justify-content: space-between;\n         height: 100%;\n     }\n\n     .e-input-group, .e-input-group.e-control-wrapper {\n         position: relative;\n         width: 100%;\n         padding: 0 4px;\n     }\n\n     input::-ms-reveal,\n     input::-ms-clear {\n         display: none;\n     }\n\n     input {\n         font-size: 1.6rem;\n         font-weight: 400;\n     }\n\n     .display-property {\n         display: flex !important;\n         gap: 1rem !important;\n     }\n\n     .e-dialog .e-footer-content {\n         box-sizing: border-box;\n         display: flex;\n         gap: 1.5rem;\n     }\n\n     .Machine {\n         direction: ltr;\n     }\n\n     .num-pad {\n         margin: 1rem 0 !important;\n     }\n\n     .deletion-keys {\n         margin: 1rem 0 !important;\n     }\n\n     .e-outline.e-input-group.e-control-container.e-control-wrapper.e-float-input.e-valid-input {\n         font-size: 1.8rem;\n     }\n </style>");
		}

		/// <summary>
		/// Child content of the EditForm: message line, ID field, password field with reveal and
		/// keyboard buttons, device row, optional numpad, and the toggle and submit buttons.
		/// </summary>
		private void RenderLoginForm(RenderTreeBuilder builder)
		{
			builder.OpenComponent<DataAnnotationsValidator>(24);
			builder.CloseComponent();

			builder.OpenElement(26, "div");
			builder.AddAttribute(27, "class", "d-flex justify-content-center message");
			// Message is used as a lookup key, so text is translated when displayed rather than
			// when it is set.
			builder.AddContent(29, DictionaryService.ChosenDictionary.GetValueOrDefault(Message));
			builder.CloseElement();

			// user id
			builder.OpenElement(31, "div");
			builder.AddAttribute(32, "class", "credentials-input");
			// The handler sits on both the wrapper and the text box, so a click on either routes
			// numpad input to the ID.
			builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IdIsSelected = true));
			builder.AddContent(35, DictionaryService.ChosenDictionary.GetValueOrDefault("User ID"));
			builder.OpenComponent<Syncfusion.Blazor.Inputs.SfTextBox>(37);
			builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IdIsSelected = true));
			builder.AddAttribute(39, "Autocomplete", Syncfusion.Blazor.Inputs.AutoComplete.Off);
			builder.AddAttribute(40, "Placeholder", DictionaryService.ChosenDictionary.GetValueOrDefault("ID"));
			builder.AddAttribute(41, "Value", credentials.Id);
			builder.AddAttribute(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => credentials.Id = value));
			// ValueExpression tells the EditForm which model property the box edits, so the
			// ValidationMessage below can find the field's errors.
			builder.AddAttribute(43, "ValueExpression", (Expression<Func<string>>)(() => credentials.Id));
			builder.CloseComponent();
			builder.OpenComponent<ValidationMessage<string>>(45);
			builder.AddAttribute(46, "For", (Expression<Func<string>>)(() => credentials.Id));
			builder.CloseComponent();
			builder.CloseElement();

			// password
			builder.OpenElement(48, "div");
			builder.AddAttribute(49, "class", "credentials-input");
			builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IdIsSelected = false));
			builder.AddContent(52, DictionaryService.ChosenDictionary.GetValueOrDefault("Password"));
			builder.OpenElement(54, "div");
			builder.AddAttribute(55, "class", "d-flex");
			builder.OpenComponent<Syncfusion.Blazor.Inputs.SfTextBox>(57);
			builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IdIsSelected = false));
			builder.AddAttribute(59, "Autocomplete", Syncfusion.Blazor.Inputs.AutoComplete.Off);
			builder.AddAttribute(60, "Placeholder", DictionaryService.ChosenDictionary.GetValueOrDefault("Password"));
			// ShowPassword switches the input between plain text and masked, and the eye icon
			// below follows the same flag.
			builder.AddAttribute(61, "Type", ShowPassword ? Syncfusion.Blazor.Inputs.InputType.Text : Syncfusion.Blazor.Inputs.InputType.Password);
			builder.AddAttribute(62, "Value", credentials.Password);
			builder.AddAttribute(63, "ValueChanged", EventCallback.Factory.Create<string>(this, value => credentials.Password = value));
			builder.AddAttribute(64, "ValueExpression", (Expression<Func<string>>)(() => credentials.Password));
			builder.CloseComponent();

			builder.OpenElement(66, "button");
			builder.AddAttribute(67, "type", "button");
			builder.AddAttribute(68, "class", "more-options " + (!DictionaryService.IsEnglish ? "border-left" : "border-right"));
			builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowPassword = !ShowPassword));
			builder.OpenElement(71, "i");
			builder.AddAttribute(72, "class", "fa-solid " + (ShowPassword ? "fa-eye-slash" : "fa-eye"));
			builder.AddAttribute(73, "style", "color: white;");
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(76, "button");
			builder.AddAttribute(77, "type", "button");
			builder.AddAttribute(78, "class", "more-options");
			builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowKeyboard = true));
			builder.AddMarkupContent(81, "<i class=\"fa-solid fa-arrow-up-right-from-square\" style=\"color: white;\"></i>");
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenComponent<ValidationMessage<string>>(83);
			builder.AddAttribute(84, "For", (Expression<Func<string>>)(() => credentials.Password));
			builder.CloseComponent();
			builder.CloseElement();

			// machine info
			builder.OpenElement(86, "div");
			builder.AddAttribute(87, "class", "Machine-info-setup");
			// The margin is reduced while the numpad is shown, leaving room for it.
			builder.AddAttribute(88, "style", "margin: " + (ShowNumPad ? "0.4rem 5rem;" : "2rem 5rem;"));
			builder.OpenElement(90, "div");
			builder.AddAttribute(91, "class", "d-flex justify-content-center Machine");
			builder.OpenElement(93, "i");
			builder.AddAttribute(94, "class", "fa-solid fa-desktop");
			builder.AddAttribute(95, "style", "padding:0 8px; color:  " + (OnlineWork ? "green" : "red") + ";");
			builder.CloseElement();
			builder.AddContent(97, " ");
			builder.AddContent(98, DeviceInfo);
			builder.CloseElement();
			builder.OpenElement(100, "div");
			// Clicking Configure runs the permission check with the credentials currently typed,
			// so an ID and password must be entered before the device can be renamed.
			builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckNameChangepermission));
			builder.AddAttribute(102, "class", "d-flex justify-content-center Machine");
			builder.AddMarkupContent(104, "<i class=\"fa-solid fa-gear\" style=\"padding: 0 8px; color: var(--sn-primary)\"></i>");
			builder.AddContent(105, DictionaryService.ChosenDictionary.GetValueOrDefault("Configure"));
			builder.CloseElement();
			builder.CloseElement();

			if (ShowNumPad)
			{
				builder.OpenComponent<Components.NumPad>(106);
				builder.AddAttribute(107, "NumKeyClicked", EventCallback.Factory.Create<string>(this, HandleNumKeyClicked));
				builder.AddAttribute(108, "BackSpaceClicked", EventCallback.Factory.Create(this, HandleBackSpaceClicked));
				builder.AddAttribute(109, "ClearClicked", EventCallback.Factory.Create(this, HandleClearClicked));
				builder.CloseComponent();
			}

			builder.OpenElement(110, "div");
			builder.AddAttribute(111, "class", "d-flex flex-column gap-3");

			builder.OpenComponent<Shared.MdButton>(113);
			builder.AddAttribute(114, "FontSize", 1.5);
			builder.AddAttribute(115, "Color", Shared.MdButton.Colors.White);
			// Toggles the current state and persists it through ChangeNumpadInfo; the label flips
			// to match.
			builder.AddAttribute(116, "OnClick", EventCallback.Factory.Create(this, () => ChangeNumpadInfo(!ShowNumPad)));
			builder.AddAttribute(117, "ChildContent", (RenderFragment)(b => b.AddContent(118, DictionaryService.ChosenDictionary.GetValueOrDefault(ShowNumPad ? "Hide Numpad" : "Show Numpad"))));
			builder.CloseComponent();

			builder.OpenComponent<Shared.MdButton>(120);
			builder.AddAttribute(121, "FontSize", 1.8);
			builder.AddAttribute(122, "IconClass", DictionaryService.IsEnglish ? "fa-solid  fa-arrow-right fa-solid-white" : "fa-solid fa-arrow-left fa-solid-white ");
			builder.AddAttribute(123, "IsIconLeft", false);
			// A submit-type button, so clicking it submits the EditForm and reaches HandleLogin
			// through OnValidSubmit.
			builder.AddAttribute(124, "Type", "submit");
			builder.AddAttribute(125, "ChildContent", (RenderFragment)(b => b.AddContent(126, DictionaryService.ChosenDictionary.GetValueOrDefault("Submit"))));
			builder.CloseComponent();

			builder.CloseElement();
		}

		/// <summary>
		/// Cancel only closes the dialog; Ok calls HandleReLogin, which also closes it before
		/// contacting the server.
		/// </summary>
		private void RenderSessionDialog(RenderTreeBuilder builder)
		{
			builder.OpenComponent<Syncfusion.Blazor.Popups.DialogTemplates>(187);
			builder.AddAttribute(188, "Header", (RenderFragment)(b => b.AddContent(189, DictionaryService.ChosenDictionary.GetValueOrDefault("Warning"))));
			builder.AddAttribute(190, "Content", (RenderFragment)(b =>
			{
				b.OpenComponent<Components.WarningAlert>(191);
				b.AddAttribute(192, "Message", DictionaryService.ChosenDictionary.GetValueOrDefault("We Have Detected An Active Session. Would You Like To End It?"));
				b.CloseComponent();
			}));
			builder.CloseComponent();

			builder.OpenComponent<Syncfusion.Blazor.Popups.DialogButtons>(194);
			builder.AddAttribute(195, "ChildContent", (RenderFragment)(b =>
			{
				b.OpenElement(196, "div");
				b.AddAttribute(197, "class", "display-property");

				b.OpenComponent<Syncfusion.Blazor.Popups.DialogButton>(199);
				b.AddAttribute(200, "IsPrimary", false);
				b.AddAttribute(201, "CssClass", "white-button");
				b.AddAttribute(202, "IconCss", "fa-solid fa-times");
				b.AddAttribute(203, "Content", DictionaryService.ChosenDictionary.GetValueOrDefault("Cancel"));
				b.AddAttribute(204, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowSessionDialogBox = false));
				b.CloseComponent();

				b.OpenComponent<Syncfusion.Blazor.Popups.DialogButton>(206);
				b.AddAttribute(207, "IsPrimary", true);
				b.AddAttribute(208, "CssClass", "default-button");
				b.AddAttribute(209, "IconCss", "fa-solid fa-check fa-solid-white");
				b.AddAttribute(210, "Content", DictionaryService.ChosenDictionary.GetValueOrDefault("Ok"));
				b.AddAttribute(211, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleReLogin));
				b.CloseComponent();

				b.CloseElement();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// No closes the prompt; Yes calls ShowShiftOpeningBox, which hides this prompt and opens
		/// OpenPosShift.
		/// </summary>
		private void RenderNewSessionDialog(RenderTreeBuilder builder)
		{
			builder.OpenComponent<Syncfusion.Blazor.Popups.DialogTemplates>(221);
			builder.AddAttribute(222, "Header", (RenderFragment)(b => b.AddContent(223, DictionaryService.ChosenDictionary.GetValueOrDefault("Open New Session?"))));
			builder.AddAttribute(224, "Content", (RenderFragment)(b =>
			{
				b.OpenComponent<Components.WarningAlert>(225);
				b.AddAttribute(226, "Message", DictionaryService.ChosenDictionary.GetValueOrDefault("No Active Shift Found! Do You Want To Add a New Shift?"));
				b.CloseComponent();
			}));
			builder.CloseComponent();

			builder.OpenComponent<Syncfusion.Blazor.Popups.DialogButtons>(228);
			builder.AddAttribute(229, "ChildContent", (RenderFragment)(b =>
			{
				b.OpenElement(230, "div");
				b.AddAttribute(231, "class", "display-property");

				b.OpenComponent<Syncfusion.Blazor.Popups.DialogButton>(233);
				b.AddAttribute(234, "IsPrimary", false);
				b.AddAttribute(235, "CssClass", "white-button");
				b.AddAttribute(236, "IconCss", "fa-solid fa-times");
				b.AddAttribute(237, "Content", DictionaryService.ChosenDictionary.GetValueOrDefault("No"));
				b.AddAttribute(238, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowNewSessionDialogBox = false));
				b.CloseComponent();

				b.OpenComponent<Syncfusion.Blazor.Popups.DialogButton>(240);
				b.AddAttribute(241, "IsPrimary", true);
				b.AddAttribute(242, "CssClass", "default-button");
				b.AddAttribute(243, "IconCss", "fa-solid fa-check fa-solid-white");
				b.AddAttribute(244, "Content", DictionaryService.ChosenDictionary.GetValueOrDefault("Yes"));
				b.AddAttribute(245, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowShiftOpeningBox));
				b.CloseComponent();

				b.CloseElement();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// The text box and the on-screen keyboard both edit TempDeviceInfo. Ok, or Enter on the
		/// keyboard button, commits the value through ConfirmSetDeviceInfo; Cancel closes the
		/// dialog and leaves DeviceInfo as it was.
		/// </summary>
		private void RenderConfigurationDialog(RenderTreeBuilder builder)
		{
			builder.OpenComponent<Syncfusion.Blazor.Popups.DialogTemplates>(255);
			builder.AddAttribute(256, "Header", (RenderFragment)(b => b.AddContent(257, DictionaryService.ChosenDictionary.GetValueOrDefault("Device Configuration"))));
			builder.AddAttribute(258, "Content", (RenderFragment)(b =>
			{
				b.OpenElement(259, "div");
				b.AddAttribute(260, "class", "d-flex justify-content-start align-items-center");
				b.AddMarkupContent(262, "<i class=\"fa-solid fa-gear\" aria-hidden=\"true\" style=\"font-size: 4rem;\"></i>");

				b.OpenElement(263, "div");
				b.AddAttribute(264, "style", "padding: 0 1.5rem; flex-grow: 1; display: inline-block;");
				b.OpenComponent<Syncfusion.Blazor.Inputs.SfTextBox>(266);
				b.AddAttribute(267, "CssClass", "e-outline");
				// The 50-character limit applies to typing in this box.
				b.AddAttribute(268, "maxlength", "50");
				b.AddAttribute(269, "Placeholder", DictionaryService.ChosenDictionary.GetValueOrDefault("Point Of Sale Name"));
				b.AddAttribute(270, "FloatLabelType", Syncfusion.Blazor.Inputs.FloatLabelType.Auto);
				b.AddAttribute(271, "Value", TempDeviceInfo);
				b.AddAttribute(272, "ValueChanged", EventCallback.Factory.Create<string>(this, value => TempDeviceInfo = value));
				b.AddAttribute(273, "ValueExpression", (Expression<Func<string>>)(() => TempDeviceInfo));
				b.CloseComponent();
				b.CloseElement();

				b.OpenElement(275, "div");
				b.AddAttribute(276, "class", "d-flex justify-content-center align-items-end");
				b.OpenElement(278, "button");
				b.AddAttribute(279, "type", "button");
				b.AddAttribute(280, "style", "background-color: transparent; border: none;");
				b.AddAttribute(281, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowKeyboardOnDevice = true));
				// This key handler sits on the keyboard button, so Enter confirms only while that
				// button has focus.
				b.AddAttribute(282, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, keyboardEnterClicked));
				b.AddMarkupContent(284, "<i class=\"fa-solid fa-arrow-up-right-from-square\" style=\"font-size: 25px;\"></i>");
				b.CloseElement();
				b.CloseElement();

				b.CloseElement();

				b.OpenComponent<Components.Keyboard>(286);
				b.AddAttribute(287, "Visible", ShowKeyboardOnDevice);
				b.AddAttribute(288, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowKeyboardOnDevice = value));
				b.AddAttribute(289, "Value", TempDeviceInfo);
				b.AddAttribute(290, "ValueChanged", EventCallback.Factory.Create<string>(this, value => TempDeviceInfo = value));
				b.CloseComponent();
			}));
			builder.CloseComponent();

			builder.OpenComponent<Syncfusion.Blazor.Popups.DialogButtons>(292);
			builder.AddAttribute(293, "ChildContent", (RenderFragment)(b =>
			{
				b.OpenElement(294, "div");
				b.AddAttribute(295, "class", "display-property");

				b.OpenComponent<Syncfusion.Blazor.Popups.DialogButton>(297);
				b.AddAttribute(298, "CssClass", "white-button");
				b.AddAttribute(299, "IconCss", "fa-solid fa-times");
				b.AddAttribute(300, "IsPrimary", false);
				b.AddAttribute(301, "Content", DictionaryService.ChosenDictionary.GetValueOrDefault("Cancel"));
				b.AddAttribute(302, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowConfiguration = false));
				b.CloseComponent();

				b.OpenComponent<Syncfusion.Blazor.Popups.DialogButton>(304);
				b.AddAttribute(305, "CssClass", "default-button");
				b.AddAttribute(306, "IconCss", "fa-solid fa-check fa-solid-white");
				b.AddAttribute(307, "IsPrimary", true);
				b.AddAttribute(308, "Content", DictionaryService.ChosenDictionary.GetValueOrDefault("Ok"));
				b.AddAttribute(309, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmSetDeviceInfo));
				b.CloseComponent();

				b.CloseElement();
			}));
			builder.CloseComponent();
		}

		#endregion

	}
}
