/*
 * Drives the screen that programs a connected device with a chosen model configuration, a serial
 * number and an optional dealer, and that manages the device's Wi-Fi link. The model, serial
 * number and dealer setters keep their paired index or text in step and then call DataUpdated,
 * ModelUpdated and UpdateProgramAbilitation, which derive the description, file names, validity
 * and whether programming may start. ExecuteProgramCommand then runs a fixed sequence of device
 * calls, advancing a progress fraction after each one and stopping at the first failure with a
 * numbered error. A successful run ends by appending an entry to a half-year JSON report,
 * rebooting the device and clearing the form for the next device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolvoRo.Communication;
using SolvoRo.Models;
using SolvoRo.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using static ZXing.Net.Mobile.Forms.ZXingScannerPage;

namespace SolvoRo.ViewModels
{
    public class ProgramViewModel : BaseViewModel
    {
		// **********************
		// Wifi source code
		// **********************

		bool isBusy = false;
		public Command LoadWifiNetworksCommand
		{
			get;
			set;
		}

		/// <summary>
		/// Guards ExecuteLoadWifiNetworksCommand so that a second load cannot start while one is
		/// still running.
		/// </summary>
		public bool IsBusy
		{
			get => isBusy;
			set => SetProperty(ref isBusy, value);
		}

		private ObservableCollection<AccessPoint> items = new ObservableCollection<AccessPoint>();

		public ObservableCollection<AccessPoint> Items
		{
			get => items;
			set => SetProperty(ref items, value);
		}
		// **********************
		// END Wifi source
		// **********************


		List<string> _models;
		public List<string> Models
		{
			get => _models;
			set => SetProperty(ref _models, value);
		}

		int _selectedModelIndex = 0;
		/// <summary>
		/// Index into Models, where 0 is the "Select a model" placeholder and maps to an empty
		/// Model. It writes the model field directly rather than the Model property, so the two
		/// setters do not call each other in a loop.
		/// </summary>
		public int SelectedModelIndex
		{
			get => _selectedModelIndex;
			set
			{
				if(_selectedModelIndex != value)
				{
					SetProperty(ref _selectedModelIndex, value);
					if (_selectedModelIndex <= 0)
					{
						model = "";
					}
					else
					{
						model = Models[_selectedModelIndex];
					}
					OnPropertyChanged(nameof(Model));
					ModelUpdated();
					DataUpdated();
				}
			}
		}

		public Command SelectNetworkCommand { get; set; }
		public Command SendWifiCommand { get; set; }
		public Command ScanQRCodeModel { get; set; }
		public Command ScanQRCodeSerialNumber { get; set; }

		/// <summary>
		/// Setting the SSID also raises SendWifiEnabled, which turns true only when the SSID is not
		/// blank.
		/// </summary>
		string connectedSsid = ""; public string ConnectedSsid
		{
			get => connectedSsid;
			set
			{
				SetProperty(ref connectedSsid, value);
				OnPropertyChanged(nameof(SendWifiEnabled));
			}
		}

		string connectedPassword = ""; public string ConnectedPassword
		{
			get => connectedPassword;
			set => SetProperty(ref connectedPassword, value);
		}

		public bool SendWifiEnabled
		{
			get => !string.IsNullOrWhiteSpace(ConnectedSsid);
		}

		/// <summary>
		/// Text form of the model, set by typing or by a QR scan. The setter matches it
		/// case-insensitively against Models to pick the list index and writes _selectedModelIndex
		/// directly so the index setter does not run again. Text with no match leaves index 0 while
		/// the text itself is kept; for example "xyz" shows the placeholder in the picker and marks
		/// the model invalid.
		/// </summary>
		string model = ""; public string Model
		{
			get => model;
			set
			{
				if (!model.Equals(value))
				{
					SetProperty(ref model, value);
					string selectedModel = Models.FirstOrDefault(x => x.Equals(model, StringComparison.InvariantCultureIgnoreCase));
					int newSelectedModelIndex = selectedModel == null ? 0 : System.Math.Max(0, Models.IndexOf(selectedModel));

					_selectedModelIndex = newSelectedModelIndex;
					OnPropertyChanged(nameof(SelectedModelIndex));
					ModelUpdated();
					DataUpdated();
				}
			}
		}

		/// <summary>
		/// Every change recolours the serial entry and reruns DataUpdated, which in turn
		/// re-evaluates whether programming is allowed.
		/// </summary>
		string serialNumber = ""; public string SerialNumber
		{
			get => serialNumber;
			set
			{
				SetProperty(ref serialNumber, value);
				OnPropertyChanged(nameof(SerialNumberEntryColor));
				DataUpdated();
			}
		}

		bool hasDealers = false; public bool HasDealers
		{
			get => hasDealers;
			set => SetProperty(ref hasDealers, value);
		}

		bool serialNumberCanBeEdited = true; public bool SerialNumberCanBeEdited
		{
			get => serialNumberCanBeEdited;
			set => SetProperty(ref serialNumberCanBeEdited, value);
		}

		/// <summary>
		/// Picker labels: a "Dealer name" placeholder at index 0, followed by the cloud dealer
		/// names in the same order as CloudDataStore.Instance.Dealers.
		/// </summary>
		public ObservableCollection<string> Dealers { get; private set; } = new ObservableCollection<string>();

		/// <summary>
		/// Picker index, offset by one for the placeholder; for example index 3 selects
		/// CloudDataStore.Instance.Dealers[2]. Index 0 or any value out of range clears Dealer and
		/// the ID. The dealerID field is written directly so the DealerID setter does not run in
		/// turn.
		/// </summary>
		int dealerIndex = 0; public int DealerIndex
		{
			get => dealerIndex;
			set
			{
				SetProperty(ref dealerIndex, value);
				if (value >= 1 && value < Dealers.Count + 1)
				{
					Dealer = CloudDataStore.Instance.Dealers[value - 1];
				}
				else
				{
					Dealer = null;
				}

				if(Dealer != null)
				{
					dealerID = Dealer.Id;
				}
				else
				{
					dealerID = null;
				}

				UpdateDealerRoles();
				UpdateProgramAbilitation();

				OnPropertyChanged(nameof(DealerID));
				OnPropertyChanged(nameof(DealerNameEntryColor));
			}
		}

		bool hasMultipleControllerConfigurationFiles = false; public bool HasMultipleControllerConfigurationFiles
		{
			get => hasMultipleControllerConfigurationFiles;
			set => SetProperty(ref hasMultipleControllerConfigurationFiles, value);
		}

		/// <summary>
		/// Selects a dealer by ID: a null or negative value clears the selection, and any other
		/// value is looked up in the cloud list. A matching dealer at list position 4 gives
		/// dealerIndex 5. An ID with no match clears both values.
		/// </summary>
		int? dealerID = null; public int? DealerID
		{
			get => dealerID;
			set
			{
				SetProperty(ref dealerID, value);
				if(value.HasValue && value >= 0)
				{
					Dealer = CloudDataStore.Instance.Dealers.FirstOrDefault(x => x.Id == this.dealerID);
				}
				else
				{
					Dealer = null;
				}

				if (Dealer != null)
				{
					int index = CloudDataStore.Instance.Dealers.IndexOf(Dealer);
					dealerIndex = index + 1;
				}
				else
				{
					dealerIndex = 0;
				}


				UpdateDealerRoles();
				UpdateProgramAbilitation();

				OnPropertyChanged(nameof(DealerIndex));
				OnPropertyChanged(nameof(DealerNameEntryColor));
			}
		}

		string dealerRoles; public string DealerRoles
		{
			get => dealerRoles;
			set => SetProperty(ref dealerRoles, value);
		}

		Dealer dealer; public Dealer Dealer
		{
			get => dealer;
			private set => SetProperty(ref dealer, value);
		}

		string programmingMessage = ""; public string ProgrammingMessage
		{
			get => programmingMessage;
			set => SetProperty(ref programmingMessage, value);
		}

		string currentSSID = ""; public string CurrentSSID
		{
			get => currentSSID;
			protected set => SetProperty(ref currentSSID, value);
		}

		double programmingProgress = 0; public double ProgrammingProgress
		{
			get => programmingProgress;
			set => SetProperty(ref programmingProgress, value);
		}

		Color programmingProgressColor; public Color ProgrammingProgressColor
		{
			get => programmingProgressColor;
			set => SetProperty(ref programmingProgressColor, value);
		}

		bool programEnabled = true; public bool ProgramEnabled
		{
			get => programEnabled;
			set => SetProperty(ref programEnabled, value);
		}

		Page _parentPage;

		public delegate void ModelValidEvent();
		public event ModelValidEvent ModelValid;

		/// <summary>
		/// Set only by DataUpdated and ClearData; it also refreshes ModelEntryColor.
		/// </summary>
		bool modelIsValid = false; public bool ModelIsValid
		{
			get => modelIsValid;
			protected set
			{
				SetProperty(ref modelIsValid, value);
				OnPropertyChanged(nameof(ModelEntryColor));
			}
		}



		/// <summary>
		/// Entry colours show red while the field is missing or invalid, and black once it has a
		/// usable value.
		/// </summary>
		public Color ModelEntryColor
		{
			get
			{
				if (ModelIsValid)
					return Color.Black;
				return Color.Red;
			}
		}

		public Color SerialNumberEntryColor
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(SerialNumber))
					return Color.Black;
				return Color.Red;
			}
		}

		public Color DealerNameEntryColor
		{
			get
			{
				if (Dealer != null)
					return Color.Black;
				return Color.Red;
			}
		}

		/// <summary>
		/// These three have private setters that raise no notification, so DataUpdated raises their
		/// change events itself.
		/// </summary>
		public string Description { get; private set; } = "";
		public string DisplayFilename { get; private set; } = "";
		public string ControllerFilename { get; private set; } = "";

		/// <summary>
		/// Changing the flag also re-runs UpdateProgramAbilitation, so ProgramEnabled drops while a
		/// run is in progress and can come back once it ends.
		/// </summary>
		bool isProgramming = false; public bool IsProgramming
		{
			get => isProgramming;
			private set
			{
				SetProperty(ref isProgramming, value);
				OnPropertyChanged(nameof(IsNotProgramming));
				UpdateProgramAbilitation();
			}
		}


		public bool IsNotProgramming
		{
			get => !IsProgramming;
		}

		public Command ProgramCommand { get; set; }
		public Command ClearCommand { get; set; }
		public Command ChangeWifiCommand { get; set; }

		public WifiNetworkDataStore DataStore { get; } = new WifiNetworkDataStore();

		/// <summary>
		/// Configuration code of the current model, written by UpdateProgramAbilitation and sent to
		/// the device as MDR; it can differ from the Model key shown to the user.
		/// </summary>
		string modelToUse = "";
		/// <summary>
		/// The page is kept so that the QR scanner pages can be pushed and popped on its navigation
		/// stack. The model list is built from the Matrix configuration keys, with a placeholder at
		/// index 0 to match the SelectedModelIndex rule. The Wi-Fi fields start from the
		/// credentials the device already reports.
		/// </summary>
		public ProgramViewModel(Page parentPage)
		{
			_parentPage = parentPage;

			List<string> tmpList = new List<string>(Matrix.Instance.Configurations.Keys);
			tmpList.Insert(0, "Select a model");


			Models = tmpList;

			LoadWifiNetworksCommand = new Command(async () => await ExecuteLoadWifiNetworksCommand());
			SelectNetworkCommand = new Command<AccessPoint>(ExecuteSelectNetwork);
			SendWifiCommand = new Command(async () => await ExecuteSendWifiCommand());

			ScanQRCodeModel = new Command(async () => await ExecuteScanQRCodeModelCommand());
			ScanQRCodeSerialNumber = new Command(async () => await ExecuteScanQRCodeSerialNumberCommand());

			ConnectedSsid = SolvoRo.Communication.Device.Instance.DeviceInfos.ExternalSSID;
			ConnectedPassword = SolvoRo.Communication.Device.Instance.DeviceInfos.ExternalPassword;

			ProgramCommand = new Command(async () => await ExecuteProgramCommand());
			ClearCommand = new Command(()=> { ClearData(true); });

			// Marks the app as programming before opening the system Wi-Fi settings.
			ChangeWifiCommand = new Command(()=> {
				App.IsProgramming = true;
				DependencyService.Get<IWifiSettingsOpener>().OpenWifiSettings();
			});


			// With no cloud dealers the dealer picker stays empty and HasDealers false, so
			// UpdateProgramAbilitation does not require a dealer.
			if(CloudDataStore.Instance.Dealers == null || CloudDataStore.Instance.Dealers.Count == 0)
			{
				HasDealers = false;
			}
			else
			{
				HasDealers = true;
				Dealers.Add("Dealer name");
				foreach (Dealer item in CloudDataStore.Instance.Dealers)
				{
					Dealers.Add(item.Name);
				}
			}
		}

		/// <summary>
		/// Opens a QR-only scanner page over the parent page. The first result stops scanning, and
		/// a non-blank text pops the page and is assigned to Model, which runs the same lookup as
		/// typed text.
		/// </summary>
		private async Task ExecuteScanQRCodeModelCommand()
		{
			var scanOptions = new ZXing.Mobile.MobileBarcodeScanningOptions()
			{
				PossibleFormats = new List<ZXing.BarcodeFormat>() 
				{
					ZXing.BarcodeFormat.QR_CODE
				},
				PureBarcode = false,
				TryHarder = true,
			};
			var scanPage = new ZXing.Net.Mobile.Forms.ZXingScannerPage(scanOptions);

			scanPage.OnScanResult += (result) =>
			{
				scanPage.IsScanning = false;

				// The scan result handler hands control to the main thread before it navigates and
				// updates bound properties.
				Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => {
					if (string.IsNullOrWhiteSpace(result.Text))
						return;
					await _parentPage.Navigation.PopAsync();
					Model = result.Text;
				});

			};

			await _parentPage.Navigation.PushAsync(scanPage);

		}

		/// <summary>
		/// Same flow as the model scan, but a non-blank result is written to SerialNumber.
		/// </summary>
		private async Task ExecuteScanQRCodeSerialNumberCommand()
		{
			var scanOptions = new ZXing.Mobile.MobileBarcodeScanningOptions()
			{
				PossibleFormats = new List<ZXing.BarcodeFormat>()
				{
					ZXing.BarcodeFormat.QR_CODE
				},
				PureBarcode = false,
				TryHarder = true,
			};
			var scanPage = new ZXing.Net.Mobile.Forms.ZXingScannerPage(scanOptions);

			scanPage.OnScanResult += (result) =>
			{
				scanPage.IsScanning = false;

				Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => {
					if (string.IsNullOrWhiteSpace(result.Text))
						return;
					await _parentPage.Navigation.PopAsync();
					SerialNumber = result.Text;
				});

			};

			await _parentPage.Navigation.PushAsync(scanPage);

		}


		/// <summary>
		/// A CID of 0 means the device is not yet programmed, so no router connection is attempted.
		/// The SSID is trimmed before it is checked, so an SSID made only of spaces is rejected. On
		/// success the SSID is reloaded from what the device now reports.
		/// </summary>
		private async Task ExecuteSendWifiCommand()
		{
			if (SolvoRo.Communication.Device.Instance.DeviceInfos.CID == 0)
			{
				await UserDialogs.Instance.AlertAsync("Please program the device before connecting to the router");
				return;
			}

			ConnectedSsid = ConnectedSsid.Trim();

			if (string.IsNullOrWhiteSpace(ConnectedSsid))
			{
				await UserDialogs.Instance.AlertAsync("Provide a network name (SSID) either selecting one from the list below or type manually", "Error");
				return;
			}

			if (await SolvoRo.Communication.Device.ConnectToWifi(ConnectedSsid, connectedPassword))
			{
				ConnectedSsid = SolvoRo.Communication.Device.Instance.DeviceInfos.ExternalSSID;
				OnPropertyChanged(nameof(DeviceInfos.IsConnectedToNetwork));
				OnPropertyChanged(nameof(DeviceInfos.IsNotConnectedToNetwork));
			}
		}

		/// <summary>
		/// Picking a listed network replaces the SSID and clears the password, so a password typed
		/// for another network is not reused.
		/// </summary>
		private void ExecuteSelectNetwork(AccessPoint ap)
		{
			ConnectedSsid = ap.SSID;
			ConnectedPassword = "";
		}

		/// <summary>
		/// Loads nothing while the device is already on a network or while a load is already
		/// running. Any exception during the load leaves the list empty, and IsBusy is reset in
		/// every case.
		/// </summary>
		private async Task ExecuteLoadWifiNetworksCommand()
		{
			if (SolvoRo.Communication.Device.Instance.DeviceInfos.IsConnectedToNetwork)
				return;
			
			if (IsBusy)
				return;

			IsBusy = true;
			try
			{
				Items.Clear();
				Items = await DataStore.GetItemsAsync();

			}
			catch (Exception)
			{
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Shows the phone's current Wi-Fi name with double quotes removed, because the platform
		/// lookup may wrap the name in them. A blank name shows a fixed placeholder, and with no
		/// IWifiInfoGetter service nothing changes.
		/// </summary>
		public void UpdateSSID()
		{
			var Wifi = DependencyService.Get<IWifiInfoGetter>();
			if (Wifi != null)
			{
				string ssid = Wifi.GetSSID();

				if (string.IsNullOrWhiteSpace(ssid))
				{
					CurrentSSID = "Unknwon Wifi";
				}
				else
				{
					CurrentSSID = ssid.Replace("\"", "");
				}
				
			}
		}

		/// <summary>
		/// Runs only when programming is enabled and a model is set, and only for a model key that
		/// is found in Matrix. Each device call must succeed before the next one starts. A failure
		/// shows a distinct error code from 0x0001 to 0x0018, clears IsProgramming and returns,
		/// leaving the device in whatever state the earlier steps produced.
		/// </summary>
		private async Task ExecuteProgramCommand()
		{
			if (!ProgramEnabled || string.IsNullOrWhiteSpace(Model))
				return;

			App.IsProgramming = true;

			if (Matrix.Instance.Configurations.TryGetValue(Model, out Configuration configuration))
			{
				IsProgramming = true;
				ProgrammingProgress = 0;
				ProgrammingProgressColor = Color.FromHex("#0072CE");




				// Counts the steps that add progress: 3 each for the display and controller, 1 for
				// Controller2, 9 for date, MDR, SNR, DSC, logs, events, DID, TDR and the report,
				// plus 1 for the access point. That gives 15 or 16 steps, and one more with an
				// access point, so a full run reaches 1.0; for example 17 steps give each step
				// 1/17.
				double tmpSteps = configuration.Controller2 != null ? 16 : 15;
				if (!string.IsNullOrWhiteSpace(User.Instance.AccessPointSSID))
					tmpSteps++;
				double step = 1 / tmpSteps;

				// With no dealer selected, a dealer ID of 0 is written to the device and to the
				// report.
				int dealerIdToWrite = Dealer == null ? 0 : Dealer.Id;
				// The time is captured once so that the TDR parameter and the report entry carry
				// the same timestamp.
				DateTime programmingDateTime = DateTime.Now;

				// Existing configuration files are deleted first so that the new files replace
				// them.
				ProgrammingMessage = "Removing configuration files...";

				if (!await SolvoRo.Communication.Device.DeleteConfigurationFiles())
				{
					await UserDialogs.Instance.AlertAsync(
						"Parameter upload error\nDevice not programmed\nError code: 0x0001",
						"Warning");
					IsProgramming = false;
					return;
				}
			
				

				ProgrammingMessage = "Sending data...";

				// Display file: upload it, have the device apply it, then record its name under
				// DFN. A configuration without display data still advances the three steps so the
				// progress total stays the same.
				if (configuration.Display != null && configuration.Display.Data != null)
				{
					if (!(await SolvoRo.Communication.Device.WriteFile(
						configuration.Display.Data, configuration.Display.FileName, true, false))
					)
					{
						await UserDialogs.Instance.AlertAsync(
							"Parameter upload error\nDevice not programmed\nError code: 0x0002",
							"Warning");
						IsProgramming = false;
						return;
					}

					ProgrammingProgress += step;

					if (!await SolvoRo.Communication.Device.UpdatePeripheralParameters(configuration.Display.FileName))
					{
						await UserDialogs.Instance.AlertAsync(
							"Parameter upload error\nDevice not programmed\nError code: 0x0003",
							"Warning");
						IsProgramming = false;
						return;
					}

					ProgrammingProgress += step;

					if (!await SolvoRo.Communication.Device.SetDisplayParameter("DFN", configuration.Display.FileName))
					{
						await UserDialogs.Instance.AlertAsync(
							"Parameter upload error\nDevice not programmed\nError code: 0x0004",
							"Warning");
						IsProgramming = false;
						return;
					}

					SolvoRo.Communication.Device.Instance.DeviceInfos.DisplayConfigurationFileName = configuration.Display.FileName;

					ProgrammingProgress += step;
				}
				else
				{
					ProgrammingProgress += step;
					ProgrammingProgress += step;
					ProgrammingProgress += step;
				}

				// Controller file follows the same upload, apply and record pattern, with the name
				// stored under CF1.
				if (configuration.Controller != null && configuration.Controller.Data != null)
				{
					if (!(await SolvoRo.Communication.Device.WriteFile(
						configuration.Controller.Data, configuration.Controller.FileName, true, false))
					)
					{
						await UserDialogs.Instance.AlertAsync(
							"Parameter upload error\nDevice not programmed\nError code: 0x0005",
							"Warning");
						IsProgramming = false;
						return;
					}

					ProgrammingProgress += step;

					if (!await SolvoRo.Communication.Device.UpdatePeripheralParameters(configuration.Controller.FileName))
					{
						await UserDialogs.Instance.AlertAsync(
							"Parameter upload error\nDevice not programmed\nError code: 0x0006",
							"Warning");
						IsProgramming = false;
						return;
					}

					ProgrammingProgress += step;

					if (!await SolvoRo.Communication.Device.SetDisplayParameter("CF1", configuration.Controller.FileName))
					{
						await UserDialogs.Instance.AlertAsync(
							"Parameter upload error\nDevice not programmed\nError code: 0x0007",
							"Warning");
						IsProgramming = false;
						return;
					}

					SolvoRo.Communication.Device.Instance.DeviceInfos.ControllerConfigurationFileName = configuration.Controller.FileName;

					ProgrammingProgress += step;
				}
				else
				{
					ProgrammingProgress += step;
					ProgrammingProgress += step;
					ProgrammingProgress += step;
				}

				// Second controller file: it is uploaded, but the device applies it only when its
				// name ends in "CTB", compared without regard to case.
				if (configuration.Controller2 != null && configuration.Controller2.Data != null)
				{
					if (!(await SolvoRo.Communication.Device.WriteFile(
						configuration.Controller2.Data, configuration.Controller2.FileName, true, false))
					)
					{
						await UserDialogs.Instance.AlertAsync(
							"Parameter upload error\nDevice not programmed\nError code: 0x0008",
							"Warning");
						IsProgramming = false;
						return;
					}

					if (configuration.Controller2.FileName != null && 
						configuration.Controller2.FileName.EndsWith("CTB", StringComparison.InvariantCultureIgnoreCase))
					{
						if (!await SolvoRo.Communication.Device.UpdatePeripheralParameters(configuration.Controller2.FileName))
						{
							await UserDialogs.Instance.AlertAsync(
								"Parameter upload error\nDevice not programmed\nError code: 0x0018",
								"Warning");
							IsProgramming = false;
							return;
						}
					}

					ProgrammingProgress += step;
				}

				if (!await SolvoRo.Communication.Device.WriteDateTime(DateTime.Now))
				{
					await UserDialogs.Instance.AlertAsync(
						"Parameter upload error\nDevice not programmed\nError code: 0x0009",
						"Warning");
					IsProgramming = false;
					return;
				}

				ProgrammingProgress += step;


				// MDR receives the configuration code in modelToUse, not the Model key; the key is
				// only kept in the report as the complete model.
				if (!await SolvoRo.Communication.Device.SetDisplayParameter("MDR", modelToUse))
				{
					await UserDialogs.Instance.AlertAsync(
						"Parameter upload error\nDevice not programmed\nError code: 0x0010",
						"Warning");
					IsProgramming = false;
					return;
				}

				SolvoRo.Communication.Device.Instance.DeviceInfos.Model = modelToUse;
				ProgrammingProgress += step;

				// Models marked Multiple and having a subcode get a suffix on the serial; for
				// example "ABC123" with subcode 2 becomes "ABC123-2".
				string serialNumberUsed = SerialNumber;
				if (configuration.Multiple.HasValue)
				{
					if (configuration.Multiple.Value)
					{
						if (configuration.Subcode.HasValue)
						{
							serialNumberUsed += $"-{configuration.Subcode}";
						}
					}
				}

				if (!await SolvoRo.Communication.Device.SetDisplayParameter("SNR", serialNumberUsed))
				{
					await UserDialogs.Instance.AlertAsync(
						"Parameter upload error\nDevice not programmed\nError code: 0x0011",
						"Warning");
					IsProgramming = false;
					return;
				}

				SolvoRo.Communication.Device.Instance.DeviceInfos.SerialNumber = serialNumberUsed;
				ProgrammingProgress += step;

				if (!await SolvoRo.Communication.Device.SetDisplayParameter("DSC", Description))
				{
					await UserDialogs.Instance.AlertAsync(
						"Parameter upload error\nDevice not programmed\nError code: 0x0012",
						"Warning");
					IsProgramming = false;
					return;
				}

				SolvoRo.Communication.Device.Instance.DeviceInfos.Description = Description;
				ProgrammingProgress += step;

				if (!await SolvoRo.Communication.Device.ClearLogs())
				{
					await UserDialogs.Instance.AlertAsync(
						"Parameter upload error\nDevice not programmed\nError code: 0x0013",
						"Warning");
					IsProgramming = false;
					return;
				}

				ProgrammingProgress += step;

				if (!await SolvoRo.Communication.Device.ClearEvents(1))
				{
					await UserDialogs.Instance.AlertAsync(
						"Parameter upload error\nDevice not programmed\nError code: 0x0014",
						"Warning");
					IsProgramming = false;
					return;
				}

				ProgrammingProgress += step;

				if (!await SolvoRo.Communication.Device.SetDisplayParameter(
					"DID", dealerIdToWrite
					))
				{
					await UserDialogs.Instance.AlertAsync(
						"Parameter upload error\nDevice not programmed\nError code: 0x0015",
						"Warning");
					IsProgramming = false;
					return;
				}

				SolvoRo.Communication.Device.Instance.DeviceInfos.DealerId = dealerIdToWrite; 

				ProgrammingProgress += step;

				string programmingDateTimeStr = programmingDateTime.ToString("yyyyMMdd_HHmmss");

				if (!await SolvoRo.Communication.Device.SetDisplayParameter(
					"TDR", programmingDateTimeStr
					))
				{
					await UserDialogs.Instance.AlertAsync(
						"Parameter upload error\nDevice not programmed\nError code: 0x0016",
						"Warning");
					IsProgramming = false;
					return;
				}

				SolvoRo.Communication.Device.Instance.DeviceInfos.ProgrammingDateTime = programmingDateTimeStr; 

				ProgrammingProgress += step;

				// The access point credentials from the user profile are sent only when an SSID is
				// configured, which matches the extra step counted in tmpSteps.
				if (!string.IsNullOrWhiteSpace(User.Instance.AccessPointSSID))
				{
					if (!await SolvoRo.Communication.Device.SetWifiConnectionParameters(
						User.Instance.AccessPointSSID, User.Instance.AccessPointPassword))
					{
						await UserDialogs.Instance.AlertAsync(
							"Parameter upload error\nDevice not programmed\nError code: 0x0017",
							"Warning");
						IsProgramming = false;
						return;
					}

					ProgrammingProgress += step;
				}



				ProgrammingMessage = "Creating report...";

				// A failure to write the report is shown to the user inside UpdateReport but does
				// not stop the rest of the run.
				await UpdateReport(programmingDateTime, dealerIdToWrite, modelToUse, serialNumberUsed, Model);
				await Task.Delay(500);
				ProgrammingProgress += step;

				ProgrammingMessage = "Programming completed successfully";
				await Task.Delay(1000);
				ProgrammingProgressColor = Color.Green;


				await SolvoRo.Communication.Device.RequestReboot(false);

				// After the reboot request, "Ok" opens the Wi-Fi settings so the user can join the
				// next device. "No" waits and then reruns the startup checks.
				if (await UserDialogs.Instance.ConfirmAsync(
					"Current device is being rebooted.\nConnect to next device", 
					"Information", 
					"Ok", 
					"No"))
				{
					var Wifi = DependencyService.Get<IWifiSettingsOpener>();
					if (Wifi != null)
					{
						Wifi.OpenWifiSettings();
					}
				}
				else
				{
					// Five cycles of 5 seconds each, showing a countdown of 25, 20, 15, 10 and 5
					// seconds remaining.
					int secondsToWait = 25;
					int stepSec = 5;
					int maxWaitCycles = secondsToWait / stepSec;
					for (int waitCycles = 0; waitCycles < maxWaitCycles; waitCycles++)
					{
						string msg = string.Format("Waiting after reboot...\n{0} seconds remaining", secondsToWait - stepSec * waitCycles);
						UserDialogs.Instance.ShowLoading(msg);
						await Task.Delay(maxWaitCycles * 1000);
					}

					UserDialogs.Instance.HideLoading();
					await Task.Delay(100);

					await App.Instance.DoStartupChecks(false);
				}


				// Clears the model and serial number but keeps the dealer and Wi-Fi fields, so the
				// next device can be programmed with them again.
				ClearData(false);
				await Task.Delay(1000);
				IsProgramming = false;
			}
		}



		/// <summary>
		/// A model starting with "ATEX" takes its serial number from the device MAC address with
		/// the dashes removed and locks the serial entry. The serialNumberAutocompiled flag fills
		/// it only once until a non-ATEX model or ClearData resets it. Any other model unlocks the
		/// entry.
		/// </summary>
		private void ModelUpdated()
		{
			if (string.IsNullOrWhiteSpace(Model))
				return;

			if (!Model.StartsWith("ATEX", StringComparison.InvariantCultureIgnoreCase))
			{
				serialNumberAutocompiled = false;

				SerialNumberCanBeEdited = true;

				return;
			}

			if (!serialNumberAutocompiled)
			{

				SerialNumber = SolvoRo.Communication.Device.Instance.DeviceInfos.MacAddress.Replace("-", "");
				SerialNumberCanBeEdited = false;
				serialNumberAutocompiled = true;
			}
		}


		/// <summary>
		/// Looks Model up in Matrix to fill Description and the display and controller file names,
		/// sets ModelIsValid and raises ModelValid in every branch. A blank model returns early, so
		/// that branch skips the property notifications and UpdateProgramAbilitation below.
		/// </summary>
		private void DataUpdated()
		{
			if (string.IsNullOrWhiteSpace(Model))
			{
				Description = "";
				DisplayFilename = "";
				ControllerFilename = "";

				ModelIsValid = false;
				ModelValid?.Invoke();
				return;
			}

			if (Matrix.Instance.Configurations.TryGetValue(Model, out Configuration mat))
			{
				Description = mat.Description;
				DisplayFilename = mat.Display != null ? mat.Display.FileName : "";
				ControllerFilename = mat.Controller != null ? mat.Controller.FileName : "";

				ModelIsValid = true;
				ModelValid?.Invoke();
			}
			else
			{
				Description = "";
				DisplayFilename = "";
				ControllerFilename = "";

				ModelIsValid = false;
				ModelValid?.Invoke();
			}

			OnPropertyChanged(nameof(Description));
			OnPropertyChanged(nameof(DisplayFilename));
			OnPropertyChanged(nameof(ControllerFilename));
			UpdateProgramAbilitation();
		}

		bool serialNumberAutocompiled = false;

		/// <summary>
		/// Joins the dealer's roles with ", "; for example roles "A" and "B" give "A, B". With no
		/// dealer the text is null.
		/// </summary>
		private void UpdateDealerRoles()
		{
			if (Dealer == null)
			{
				DealerRoles = null;
				return;
			}

			string newDealerRoles = "";
			foreach (string role in Dealer.Roles)
			{
				if (string.IsNullOrWhiteSpace(newDealerRoles))
				{
					newDealerRoles += role;
				}
				else
				{
					newDealerRoles += ", " + role;
				}
			}
			DealerRoles = newDealerRoles;
		}

		/// <summary>
		/// Programming is allowed only when no run is in progress, the model is found in Matrix,
		/// the serial number is not blank, the configuration has both a controller and a display
		/// file, and a dealer is chosen whenever dealers exist. The same pass also records
		/// modelToUse and whether a second controller file is present.
		/// </summary>
		private void UpdateProgramAbilitation()
		{
			ProgramEnabled = true;

			if (string.IsNullOrWhiteSpace(Model))
			{
				ProgramEnabled = false;
				return;
			}


			bool model = Matrix.Instance.Configurations.TryGetValue(Model, out Configuration config);
			bool esn = !string.IsNullOrWhiteSpace(SerialNumber);
			bool files = (model && config.Controller != null && config.Display != null);

			bool dealerOk = (!HasDealers) || (Dealer != null);

			HasMultipleControllerConfigurationFiles = config != null && config.Controller2 != null;

			if (model)
			{
				modelToUse = config.Code;
			}

			ProgramEnabled = !IsProgramming && model && esn && files && dealerOk;
		}


		/// <summary>
		/// Resets the index first and then the text. Text with no match already leaves the index at
		/// 0, so that setter would skip it and the separate Model reset is what clears the text.
		/// Only a full clear also drops the dealer and the Wi-Fi credentials.
		/// </summary>
		public void ClearData(bool clearDealer)
		{
			SelectedModelIndex = 0;

			Model = "";
			SerialNumber = "";
			Description = "";
			DisplayFilename = "";
			ControllerFilename = "";

			SerialNumberCanBeEdited = true;
			serialNumberAutocompiled = false;
			HasMultipleControllerConfigurationFiles = false;

			if (clearDealer)
			{
				DealerIndex = 0;
				DealerID = null;

				ConnectedSsid = "";
				ConnectedPassword = "";
			}

			ModelIsValid = false;
		}

		/// <summary>
		/// Reports are grouped by half year: a month of 6 or more gives period "06", and any
		/// earlier month gives "01". For example, a month of 7 writes to rep_&lt;year&gt;_06.json.
		/// </summary>
		private async Task UpdateReport(DateTime dateTime, int dealerIdToSave, string modelUsed, string serialNumberUsed, string completeModel)
		{
			string period = (dateTime.Month >= 6) ? "06" : "01";
			string filename = $"rep_{dateTime.Year}_{period}.json";

			try
			{
				// Storage access is requested before the path is read. If the platform returns no
				// path, the application data folder is used, created if needed, under SolvoRo/rep.
				IFileHelper fileHelper = DependencyService.Get<IFileHelper>();
				fileHelper.RequestStorageAccess();
				string destFolderPath = fileHelper.GetStoragePath();
				if (destFolderPath == null)
				{
					destFolderPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
				}
				destFolderPath = Path.Combine(destFolderPath, "SolvoRo", "rep");

				if (!Directory.Exists(destFolderPath))
				{
					Directory.CreateDirectory(destFolderPath);
				}

				string destFilePath = Path.Combine(destFolderPath, filename);



				// A missing file starts an empty list. A file that cannot be parsed also starts an
				// empty list, so the rewrite below replaces its previous contents with the new
				// entry alone.
				List<ReportEntry> entries = null;
				if (!File.Exists(destFilePath))
				{
					entries = new List<ReportEntry>();
					File.Create(destFilePath).Close();
				}
				else
				{
					try
					{
						entries = JsonConvert.DeserializeObject<List<ReportEntry>>(File.ReadAllText(destFilePath));
					}
					catch (Exception)
					{
						entries = new List<ReportEntry>();
					}
				}

				entries.Add(new ReportEntry 
				{
					Date = dateTime,
					Model = modelUsed,
					SerialNumber = serialNumberUsed,
					CompleteModel = completeModel,
					DealerId = dealerIdToSave
				});

				// The entire list is serialized and the file is overwritten, so each run rewrites
				// the report with the new entry at the end.
				string newJsonContents = JsonConvert.SerializeObject(entries);
				File.WriteAllText(destFilePath, newJsonContents);
			}
			catch (Exception)
			{
				await UserDialogs.Instance.AlertAsync("Unable to update report", "Error");
			}
		}
	}
}
