/*
 * Shows a prompt window whose header, message text and set of Yes/No/OK/Cancel buttons come from
 * properties the window binds to itself, and records in the public result field which button
 * closed it. A caller creates the window and calls one showMessage overload to fill those
 * properties and raise PropertyChanged for them. It then shows the window and reads result after
 * it closes, plus resUsername and resPassword for the login prompt. The typed overload pulls its
 * strings from the theme dictionary merged in the constructor, so that setup must come first.
 * Holding Ctrl while pressing Yes or OK yields separate H_ results.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Interop;
using SyvoRio.lib;

namespace DSP.Controls.WindowsUI
{
	public partial class frmMessageBox : Window, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler? PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged for the named property; with no argument, CallerMemberName fills
		/// in the calling member's name. The showMessage overloads pass names explicitly because
		/// they run outside the property setters.
		/// </summary>
		protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Message kind last passed to showMessage(typeMessage); Window_Loaded reads it to decide
		/// whether to focus the username box, so it must be set before the window loads.
		/// </summary>
		private typeMessage MType;
		/// <summary>
		/// Outcome written by the button and Enter-key handlers just before Close; it stays at the
		/// enum's default value if the window is closed any other way.
		/// </summary>
		public ResultMessage result;
		public frmMessageBox()
		{
			this.InitializeComponent();
			// Setting the window as its own DataContext lets bindings in the markup resolve
			// directly against bHeader, bMessage and the button flags.
			this.DataContext = this;

			// Clearing first drops any resources declared on the window itself, so only the
			// current theme dictionary is merged here; FindResource in showMessage(typeMessage)
			// finds its strings through this dictionary or further up the tree.
			this.Resources.Clear();
			this.Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
		}
		/// <summary>
		/// These auto-properties raise no notification of their own; a new value reaches the
		/// bindings only when a showMessage overload calls OnPropertyChanged after setting it.
		/// </summary>
		public string bHeader { get; set; }
		public string bMessage { get; set; }
		/// <summary>
		/// The button flags are only ever set to true in this class and never reset, so they
		/// accumulate if more than one showMessage call is made on the same instance.
		/// </summary>
		public bool bYes { get; set; }
		public bool bNo { get; set; }
		public bool bOK { get; set; }
		public bool bCancel { get; set; }

		/// <summary>
		/// Reads straight from the login text box, which is shown only for the Login message kind;
		/// for other kinds the box stays collapsed and this returns whatever text it holds.
		/// </summary>
		public string resUsername
		{
			get
			{
				return this.txtUsername.Text;
			}
		}
		/// <summary>
		/// PasswordBox.Password hands back the entered text as a plain string.
		/// </summary>
		public string resPassword
		{
			get
			{
				return this.pwxPassword.Password;
			}
		}
		/// <summary>
		/// YesNo true turns on Yes and No; false turns on OK and Cancel. All six names are
		/// notified, so bindings refresh every button, including ones this call left alone.
		/// </summary>
		public void showMessage(string Header, string ContentMessage, bool YesNo)
		{
			bHeader = Header;
			bMessage = ContentMessage;

			if (YesNo)
			{
				bYes = true;
				bNo = true;
			}
			else
			{
				bOK = true;
				bCancel = true;
			}
			OnPropertyChanged("bHeader");
			OnPropertyChanged("bMessage");
			OnPropertyChanged("bYes");
			OnPropertyChanged("bNo");
			OnPropertyChanged("bOK");
			OnPropertyChanged("bCancel");
		}
		/// <summary>
		/// Single-button variant: only OK is turned on and only the three changed properties are
		/// notified, so Yes, No and Cancel keep whatever state they already had.
		/// </summary>
		public void showMessage(string Header, string ContentMessage)
		{
			bHeader = Header;
			bMessage = ContentMessage;

			bOK = true;
			OnPropertyChanged("bHeader");
			OnPropertyChanged("bMessage");
			OnPropertyChanged("bOK");
		}
		/// <summary>
		/// Maps a typeMessage to resource keys for the header and body, and to either a Yes/No pair
		/// or an OK button, sometimes paired with Cancel.
		/// </summary>
		public void showMessage(typeMessage type)
		{
			bool en = SyvoRio.lib.ConfigService.SWlang == LangType.English;

			this.MType = type;

			// A type with no case here leaves the text and flags unchanged, though the
			// notifications after the switch still fire.
			switch (type)
			{
				case typeMessage.ResetEQ:
					// FindResource throws if the key is missing from every reachable dictionary;
					// the as-cast turns a resource that is not a string into null.
					bHeader = this.FindResource("msgResetEQ") as string;
					bMessage = this.FindResource("msgResetContent") as string;
					bYes = true;
					bNo = true;
					break;
				case typeMessage.WifiPassError:
					bHeader = this.FindResource("msgWifiError1") as string;
					bMessage = this.FindResource("msgWifiErrorContent1") as string;
					bOK = true;
					break;
				case typeMessage.WifiHostChange:
					bHeader = this.FindResource("msgWifiHostChange") as string;
					bMessage = this.FindResource("msgWifiHostChange") as string;
					bYes = true;
					bNo = true;
					break;
				case typeMessage.WrongFirmwareType:
					bHeader = this.FindResource("msgFirmwareError") as string;
					bMessage = this.FindResource("msgFirmwareMismatchContent") as string;
					bOK = true;
					break;
				case typeMessage.FirmwareFileError:
					bHeader = this.FindResource("msgFirmwareError") as string;
					bMessage = this.FindResource("msgFirmwareFileError") as string;
					bOK = true;
					break;
				case typeMessage.WrongModelType:
					bHeader = this.FindResource("msgLoadFileError") as string;
					bMessage = this.FindResource("msgLoadFileErrorModelType") as string;
					bOK = true;
					break;
				case typeMessage.FactoryReset:
					bHeader = this.FindResource("msgFactoryReset") as string;
					bMessage = this.FindResource("msgFactoryResetContent") as string;
					bYes = true;
					bNo = true;
					break;
				case typeMessage.FactoryResetSuccess:
					bHeader = this.FindResource("msgFactoryReset") as string;
					bMessage = this.FindResource("msgFactoryResetSuccessContent") as string;
					bOK = true;
					break;
				case typeMessage.WifiPassChange:
					bHeader = this.FindResource("msgWifiWarningPassword") as string;
					bMessage = this.FindResource("msgWifiWarningPasswordContent") as string;
					bYes = true;
					bNo = true;
					break;
				case typeMessage.LoadOutputFileError:
					bHeader = this.FindResource("msgLoadFileError") as string;
					bMessage = this.FindResource("msgLoadFileErrorOutput") as string;
					bOK = true;
					break;
				case typeMessage.LoadInputFileError:
					bHeader = this.FindResource("msgLoadFileError") as string;
					bMessage = this.FindResource("msgLoadFileErrorInput") as string;
					bOK = true;
					break;
				// Login swaps the message text block for the username/password grid and leaves
				// bMessage unset; OK, Enter in the password box, or Cancel then closes the window.
				case typeMessage.Login:
					bHeader = this.FindResource("msgUserLogin") as string;
					this.tbxMessage.Visibility = Visibility.Collapsed;
					this.grdLogin.Visibility = Visibility.Visible;
					bOK = true;
					bCancel = true;
					break;
				case typeMessage.UsernamePasswordError:
					bHeader = this.FindResource("msgUserLoginError") as string;
					bMessage = this.FindResource("msgUserLoginErrorContent") as string;
					bOK = true;
					break;
				case typeMessage.ClientIDerror:
					bHeader = this.FindResource("msgClientError") as string;
					bMessage = this.FindResource("msgClientErrorContent") as string;
					bOK = true;
					break;
				case typeMessage.ChangeNetworkInterface:
					bHeader = this.FindResource("msgNetworkInterfaceChange") as string;
					bMessage = this.FindResource("msgNetworkInterfaceChangeContent") as string;
					bOK = true;
					break;
				case typeMessage.RegisterCodeSuccess:
					bHeader = this.FindResource("msgRegisterCode") as string;
					bMessage = this.FindResource("msgRegisterCodeSuccess") as string;
					bOK = true;
					break;
				case typeMessage.RegisterCodeSuccesss:
					bHeader = this.FindResource("msgRegisterCode") as string;
					bMessage = this.FindResource("msgRegisterActivateSuccess") as string;
					bOK = true;
					break;
				case typeMessage.RevokeCodeSuccess:
					bHeader = this.FindResource("msgRegisterCode") as string;
					bMessage = this.FindResource("msgRegisterRevokeSuccess") as string;
					bOK = true;
					break;
				case typeMessage.ErrorCodeInuse:
					bHeader = this.FindResource("msgRegisterCodeError") as string;
					bMessage = this.FindResource("msgRegisterCodeAlreadyAnotherPC") as string;
					bOK = true;
					break;
				case typeMessage.ErrorRevoke:
					bHeader = this.FindResource("msgRegisterRevokeCodeError") as string;
					bMessage = this.FindResource("msgRegisterRevokeCodeError") as string;
					bOK = true;
					break;
				case typeMessage.ErrorMultiPCdetect:
					bHeader = this.FindResource("msgMultiPCdetect") as string;
					bMessage = this.FindResource("msgMultiPCdetectContent") as string;
					bOK = true;
					break;
				case typeMessage.SavePresetSuccess:
					bHeader = this.FindResource("msgPreset") as string;
					bMessage = this.FindResource("msgPresetSave") as string;
					bOK = true;
					break;
				case typeMessage.LoadPresetSuccess:
					bHeader = this.FindResource("msgPreset") as string;
					bMessage = this.FindResource("msgPresetLoad") as string;
					bOK = true;
					break;
				case typeMessage.LoadPresetFail:
					bHeader = this.FindResource("msgPreset") as string;
					bMessage = this.FindResource("msgPresetLoadFail") as string;
					bOK = true;
					break;
				case typeMessage.UpdateFirmwareSuccess:
					bHeader = this.FindResource("msgFirmwareUpdate") as string;
					bMessage = this.FindResource("msgFirmwareUpdateSuccess") as string;
					bOK = true;
					break;
				case typeMessage.UpdateFirmwareFail:
					bHeader = this.FindResource("msgFirmwareUpdate") as string;
					bMessage = this.FindResource("msgFirmwareUpdateFail") as string;
					bOK = true;
					break;
				case typeMessage.BackupDataFail:
					bHeader = this.FindResource("msgFirmwareUpdate") as string;
					bMessage = this.FindResource("msgFirmwareBackupFail") as string;
					bYes = true;
					bNo = true;
					break;
				case typeMessage.PhantomPowerON:
					bHeader = this.FindResource("msgPhantom") as string;
					bMessage = this.FindResource("msgPhantomONcontent") as string;
					bYes = true;
					bNo = true;
					break;
				// This confirmation uses OK and Cancel rather than Yes and No, so the caller sees
				// ok, H_ok or cancel.
				case typeMessage.JoinGroup:
					bHeader = this.FindResource("msgHJoinGroup") as string;
					bMessage = this.FindResource("msgMJoinGroup") as string;
					bOK = true;
					bCancel = true;
					break;
				case typeMessage.DSP_Reboot:
					bHeader = this.FindResource("msgReboot") as string;
					bMessage = this.FindResource("msgRebootContent") as string;
					bYes = true;
					bNo = true;
					break;
				case typeMessage.DSP__CHKPassword:
					bHeader = this.FindResource("msgWifiWarningPassword") as string;
					bMessage = this.FindResource("msgWifiPasswordLength") as string;
					bOK = true;
					break;
				case typeMessage.PasswordCorrect:
					bHeader = this.FindResource("msgPassword") as string;
					bMessage = this.FindResource("msgPasswordCorrect") as string;
					bOK = true;
					break;
				case typeMessage.PasswordFail:
					bHeader = this.FindResource("msgPassword") as string;
					bMessage = this.FindResource("msgPasswordFail") as string;
					bOK = true;
					break;
				case typeMessage.BootModeFail:
					bHeader = this.FindResource("msgFirmwareUpdate") as string;
					bMessage = this.FindResource("msgBootModeFail") as string;
					bYes = true;
					bNo = true;
					break;
				case typeMessage.InvaildFirmware:
					bHeader = this.FindResource("msgFirmwareError") as string;
					bMessage = this.FindResource("msgFirmwareInvalid") as string;
					bOK = true;
					break;
				case typeMessage.InvaildFirmwareMAC:
					bHeader = this.FindResource("msgFirmwareError") as string;
					bMessage = this.FindResource("msgFirmwareMACmismatch") as string;
					bOK = true;
					break;
				case typeMessage.OldFirmware:
					bHeader = this.FindResource("msgFirmwareError") as string;
					bMessage = this.FindResource("msgFirmwareOld") as string;
					bOK = true;
					break;
				case typeMessage.RestoreFirmwareFail:
					bHeader = this.FindResource("msgFirmwareUpdate") as string;
					bMessage = this.FindResource("msgFirmwareRestoreFail") as string;
					bOK = true;
					break;
				case typeMessage.LoadcompleteProcessing_restart:
					bHeader = this.FindResource("msgLoadComplete") as string;
					bMessage = this.FindResource("msgLoadCompleteRestart") as string;
					bOK = true;
					break;
				case typeMessage.HardcodeUnlocked:
					bHeader = this.FindResource("msgUnlockCode") as string;
					bMessage = this.FindResource("msgUnlockCodeUnlocked") as string;
					bOK = true;
					break;
				case typeMessage.HardcodeActivated:
					bHeader = this.FindResource("msgUnlockCode") as string;
					bMessage = this.FindResource("msgUnlockCodeActivated") as string;
					bOK = true;
					break;
				case typeMessage.HardcodeWrong:
					bHeader = this.FindResource("msgUnlockCode") as string;
					bMessage = this.FindResource("msgUnlockCodeWrong") as string;
					bOK = true;
					break;
				case typeMessage.UnlockCodeCanceled:
					bHeader = this.FindResource("msgUnlockCode") as string;
					bMessage = this.FindResource("msgUnlockCodeCanceled") as string;
					bOK = true;
					break;

			}

			// Raised once after the switch so a single pass covers every case, including Login,
			// where bMessage keeps its earlier value.
			OnPropertyChanged("bHeader");
			OnPropertyChanged("bMessage");
			OnPropertyChanged("bYes");
			OnPropertyChanged("bNo");
			OnPropertyChanged("bOK");
			OnPropertyChanged("bCancel");

		}
		#region MOUSE/KEYBOARD

		/// <summary>
		/// Ctrl is read from the global keyboard state at click time, not from the event; Ctrl+Yes
		/// gives H_yes and a plain click gives yes.
		/// </summary>
		private void cmdYes_Click(object sender, RoutedEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{ this.result = ResultMessage.H_yes; }
			else
			{ this.result = ResultMessage.yes; }
			this.Close();
		}
		/// <summary>
		/// No has a single result value, with no Ctrl variant.
		/// </summary>
		private void cmdNo_Click(object sender, RoutedEventArgs e)
		{
			this.result = ResultMessage.no;
			this.Close();
		}
		/// <summary>
		/// Same Ctrl check as Yes: Ctrl+OK gives H_ok, a plain OK gives ok.
		/// </summary>
		private void cmdOK_Click(object sender, RoutedEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{ this.result = ResultMessage.H_ok; }
			else
			{ this.result = ResultMessage.ok; }
			this.Close();
		}
		/// <summary>
		/// Enter in the password box acts as OK but always gives plain ok, even with Ctrl held,
		/// since no key-state check is made here.
		/// </summary>
		private void pwxPassword_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				this.result = ResultMessage.ok;
				this.Close();
			}
		}
		/// <summary>
		/// Cancel, like No, has only one result value.
		/// </summary>
		private void cmdCancel_Click(object sender, RoutedEventArgs e)
		{
			this.result = ResultMessage.cancel;

			this.Close();
		}
		/// <summary>
		/// Runs when the window has loaded, so showMessage(typeMessage.Login) must be called before
		/// the window is shown for the username box to receive focus.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (MType == typeMessage.Login)
			{
				this.txtUsername.Focus();
			}
		}
		#endregion


	}
}
