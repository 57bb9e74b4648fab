/*
 * Loads one day of logged samples from the connected controller and turns them into parallel
 * temperature series. It shows them as an on-screen line chart or writes them into a landscape PDF
 * report. A date change restarts a short timer whose tick calls UpdateGraphs, which decodes
 * samples into per-day dictionaries and sets the visible time window; CreateGraph then filters
 * those dictionaries to the window and builds the chart. Scroll and zoom only move the window and
 * redraw. CanUpdateGraphs is a busy flag shared by every read and draw path, and the series
 * switches are saved as JSON in secure storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microcharts;
using Newtonsoft.Json;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

using SolvoRo.Communication;
using SolvoRo.Models;
using SolvoRo.Tools;

using Acr.UserDialogs;

using Didstopia.PDFSharp.Drawing;
using Didstopia.PDFSharp.Pdf;
using Didstopia.PDFSharp.Fonts;

using Device = SolvoRo.Communication.Device;

namespace SolvoRo.ViewModels
{
    /// <summary>
    /// The scroll and zoom Enabled properties are computed and have no backing field. They are
    /// refreshed only through the explicit OnPropertyChanged calls made after the window moves or
    /// the day is reloaded.
    /// </summary>
    public class GraphsViewModel : BaseViewModel
    {
        #region Private class

        /// <summary>
        /// Snapshot of the six series switches, serialized to JSON under the graph_switches_memory
        /// key. Its defaults (coldroom and setpoint on, all others off) equal the initial values of
        /// the visibility fields, so a missing or unreadable stored value gives the same starting
        /// state.
        /// </summary>
        private class SwitchesMemory
        {
            public bool Coldroom { get; set; } = true;
            public bool Setpoint { get; set; } = true;
            public bool Limits { get; set; } = false;
            public bool Evaporator { get; set; } = false;
            public bool Condenser { get; set; } = false;
            public bool Additional { get; set; } = false;

            public SwitchesMemory()
            {
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// All six commands are created once in the constructor and only forward to the private
        /// methods with matching names; the private setters keep bindings from replacing them.
        /// </summary>
        public ICommand ScrollBackCommand
        {
            get;
            private set;
        }

        public ICommand ScrollForwardCommand
        {
            get;
            private set;
        }

        public ICommand ZoomOutCommand
        {
            get;
            private set;
        }

        public ICommand ZoomInCommand
        {
            get;
            private set;
        }

        public ICommand ResetCommand
        {
            get;
            private set;
        }

        public ICommand CreatePDFCommand
        {
            get;
            private set;
        }

        #endregion

        #region Public properties

        #region SelectedBoard

        /// <summary>
        /// Starts at the first entry of AvailableBoard.AvailableBoards; BoardAddressToUse reads it
        /// to choose which board's log is fetched.
        /// </summary>
        private AvailableBoard _selectedBoard = AvailableBoard.AvailableBoards[0];
        public AvailableBoard SelectedBoard
        {
            get
            {
                return _selectedBoard;
            }
            set
            {
                // Choosing a different board reloads the day at once on the main thread and skips
                // the debounce timer used for date changes. UpdateGraphs still returns without
                // work if another read or draw holds CanUpdateGraphs.
                if (_selectedBoard != value)
                {
                    _selectedBoard = value;
                    OnPropertyChanged("SelectedBoard");
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        await UpdateGraphs();
                    });
                }
            }
        }

        #endregion

        #region DataRead

        /// <summary>
        /// Set to true at the end of UpdateDates, whether the log-day query succeeded or threw.
        /// </summary>
        public bool DataRead
        {
            get;
            set;
        }

        #endregion

        #region IsGeneratingPDF

        /// <summary>
        /// Also guards CreatePdf against re-entry: a second press while a document is being built
        /// returns at once, and CreatePdf's finally block clears the flag again.
        /// </summary>
        private bool isGeneratingPDF = false;
        public bool IsGeneratingPDF
        {
            get
            {
                return isGeneratingPDF;
            }
            set
            {
                SetProperty(ref isGeneratingPDF, value);
            }
        }

        #endregion

        #region ZoomEnabled

        public bool ZoomInEnabled
        {
            get
            {
                // Zooming in halves the window, so it is offered only while half the current width
                // is at least 3 minutes, i.e. visibleMinutes of 6 or more. A 5-minute window would
                // shrink to 2.5 and is refused, the same test ZoomIn applies.
                return (timeBegin != null && timeEnd != null && timeMin != null && timeMax != null && visibleMinutes / 2 >= 3.0);
            }
        }

        public bool ZoomOutEnabled
        {
            get
            {
                // True while the window is narrower than the day's data on either side; once it
                // runs from timeMin to timeMax there is nothing left to reveal.
                return (timeBegin != null && timeEnd != null && timeMin != null && timeMax != null && (timeBegin.Value != timeMin.Value || timeEnd.Value != timeMax.Value));
            }
        }

        #endregion

        #region ScrollEnabled

        public bool ScrollBackEnabled
        {
            get
            {
                // Enabled until the window's start reaches the first sample time; ScrollBack
                // clamps the start to exactly timeMin, so this equality test turns false at the
                // edge.
                return (timeBegin != null && timeEnd != null && timeMin != null && timeMax != null && timeBegin.Value != timeMin.Value);
            }
        }

        public bool ScrollForwardEnabled
        {
            get
            {
                // Mirror of ScrollBackEnabled for the end of the window; ScrollForward clamps the
                // end to exactly timeMax.
                return (timeBegin != null && timeEnd != null && timeMin != null && timeMax != null && timeEnd.Value != timeMax.Value);
            }
        }

        #endregion

        public string ColdroomSwitchName
        {
            get
            {
                // Every listed device type yields the same label here. Types outside the list get
                // the placeholder, which then also appears in the PDF legend.
                var currentDevice = Device.Instance;
                if (currentDevice.DeviceType == Communication.DeviceType.Pharma)
                    return "Thermostat";
                if (currentDevice.DeviceType == Communication.DeviceType.Clima_SetRh || currentDevice.DeviceType == Communication.DeviceType.Clima_NoSetRh)
                    return "Thermostat";
                else if (currentDevice.DeviceType == Communication.DeviceType.Monotemperatura || currentDevice.DeviceType == Communication.DeviceType.Monotemperatura_DoppioEvaporatore)
                    return "Thermostat";
                else if (currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_MonitorSecondaZona_S2 || currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_TermostatoSecondaZona_S2 ||
                         currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_MonitorSecondaZona_S3 || currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_TermostatoSecondaZona_S3 ||
                         currentDevice.DeviceType == Communication.DeviceType.Bacchus_Mono_S2 || currentDevice.DeviceType == Communication.DeviceType.Bacchus_Mono_S3 ||
                         currentDevice.DeviceType == Communication.DeviceType.Bacchus_Multi_S2 || currentDevice.DeviceType == Communication.DeviceType.Bacchus_Multi_S3)
                    return "Thermostat";
                else
                    return "<unknown_dt>";
            }
        }

        public string CondenserSwitchName
        {
            get
            {
                // The condenser series is shown under a per-type label, such as Evaporator 2,
                // Thermostat 2 or Monitor. Unlisted types, Bacchus_Mono_S2 among them, get the
                // placeholder, and CondenserCanBeVisible already keeps that series hidden for
                // Bacchus_Mono_S2.
                var currentDevice = Device.Instance;
                if (currentDevice.DeviceType == Communication.DeviceType.Pharma)
                    return "Condenser";
                else if (currentDevice.DeviceType == Communication.DeviceType.Clima_SetRh || currentDevice.DeviceType == Communication.DeviceType.Clima_NoSetRh)
                    return "Condenser";
                else if (currentDevice.DeviceType == Communication.DeviceType.Monotemperatura)
                    return "Condenser";
                else if (currentDevice.DeviceType == Communication.DeviceType.Monotemperatura_DoppioEvaporatore)
                    return "Evaporator 2";
                else if (currentDevice.DeviceType == Communication.DeviceType.Bacchus_Mono_S3)
                    return "Condenser";
                else if (currentDevice.DeviceType == Communication.DeviceType.Bacchus_Multi_S2)
                    return "Condenser";
                else if (currentDevice.DeviceType == Communication.DeviceType.Bacchus_Multi_S3)
                    return "Thermostat 2";
                else if (currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_TermostatoSecondaZona_S2)
                    return "Condenser";
                else if (currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_TermostatoSecondaZona_S3)
                    return "Thermostat 2";
                else if (currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_MonitorSecondaZona_S2)
                    return "Condenser";
                else if (currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_MonitorSecondaZona_S3)
                    return "Monitor";
                else
                    return "<unknown_dt>";
            }
        }

        public string EvaporatorSwitchName
        {
            get
            {
                // Same per-type relabelling for the evaporator series. Bacchus_Mono_S3 is not
                // listed and gets the placeholder, matching EvaporatorCanBeVisible being false for
                // it.
                var currentDevice = Device.Instance;
                if (currentDevice.DeviceType == Communication.DeviceType.Pharma)
                    return "Evaporator";
                else if (currentDevice.DeviceType == Communication.DeviceType.Clima_SetRh || currentDevice.DeviceType == Communication.DeviceType.Clima_NoSetRh)
                    return "Evaporator";
                else if (currentDevice.DeviceType == Communication.DeviceType.Monotemperatura || currentDevice.DeviceType == Communication.DeviceType.Monotemperatura_DoppioEvaporatore)
                    return "Evaporator";
                else if (currentDevice.DeviceType == Communication.DeviceType.Bacchus_Mono_S2)
                    return "Evaporator";
                else if (currentDevice.DeviceType == Communication.DeviceType.Bacchus_Multi_S2)
                    return "Thermostat 2";
                else if (currentDevice.DeviceType == Communication.DeviceType.Bacchus_Multi_S3)
                    return "Evaporator";
                else if (currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_TermostatoSecondaZona_S2)
                    return "Thermostat 2";
                else if (currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_TermostatoSecondaZona_S3)
                    return "Evaporator";
                else if (currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_MonitorSecondaZona_S2)
                    return "Monitor";
                else if (currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_MonitorSecondaZona_S3)
                    return "Evaporator";
                else
                    return "<unknown_dt>";
            }
        }

        public bool HasHumiditySwitch
        {
            get
            {
                var currentDevice = Device.Instance;
                // Only Clima_SetRh devices have the humidity series.
                return currentDevice.DeviceType == Communication.DeviceType.Clima_SetRh;
            }
        }

        public bool HasSecondSetpointSwitch
        {
            get
            {
                var currentDevice = Device.Instance;
                // These four device types show the additional series under the Setpoint 2 label.
                return currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_TermostatoSecondaZona_S2 || currentDevice.DeviceType == Communication.DeviceType.TavolaCalda_TermostatoSecondaZona_S3 ||
                                                                    currentDevice.DeviceType == Communication.DeviceType.Bacchus_Multi_S2 || currentDevice.DeviceType == Communication.DeviceType.Bacchus_Multi_S3;
            }
        }

        public bool HasPharmaMonitor
        {
            get
            {
                // The monitor series exists only on Pharma devices, and only when the board in use
                // reports a monitor probe.
                var currentDevice = Device.Instance;
                if (currentDevice.DeviceType == Communication.DeviceType.Pharma)
                {
                    // In twin configuration the primary board is preferred, and the secondary is
                    // checked only when the primary is flagged damaged. If both are damaged,
                    // control falls through to false.
                    if (currentDevice.PharmaIsTwinConfiguration)
                    {
                        if (!currentDevice.PharmaPrimaryBoardDamaged)
                            return currentDevice.PharmaHasPrimaryMonitorProbe;
                        else if (!currentDevice.PharmaSecondaryBoardDamaged)
                            return currentDevice.PharmaHasSecondaryMonitorProbe;
                    }
                    else
                    {
                        // Single-board configuration: a damaged primary means no monitor series.
                        if (!currentDevice.PharmaPrimaryBoardDamaged)
                            return currentDevice.PharmaHasPrimaryMonitorProbe;
                    }
                }
                return false;
            }
        }

        public bool HasAdditionalSwitch
        {
            get
            {
                // The three sources belong to disjoint device types (Clima_SetRh, the four
                // Setpoint 2 types, Pharma), so at most one of them is true for a given device.
                return (HasHumiditySwitch || HasSecondSetpointSwitch || HasPharmaMonitor);
            }
        }

        public string AdditionalSwitchName
        {
            get
            {
                var currentDevice = Device.Instance;
                // This priority order differs from the colour choice in CreateGraph. The three
                // flags are mutually exclusive, so both places pick the same source.
                if (HasPharmaMonitor)
                    return "Monitor";
                else if (HasHumiditySwitch)
                    return "Rh %";
                else if (HasSecondSetpointSwitch)
                    return "Setpoint 2";
                else
                    return "<unknown_dt>";
            }
        }

        #region Date

        private DateTime date;
        public DateTime Date
        {
            get
            {
                return date;
            }
            set
            {
                // Only a real change restarts the debounce timer. Changes arriving within 100 ms
                // of each other keep restarting it, so only the last date is loaded.
                if (value != date)
                {
                    SetProperty(ref date, value);
                    StartUpdateGraphsTimer();
                }
            }
        }

        #endregion

        #region MinDate

        private DateTime minDate;
        public DateTime MinDate
        {
            get
            {
                return minDate;
            }
            set
            {
                SetProperty(ref minDate, value);
            }
        }

        #endregion

        #region MaxDate

        private DateTime maxDate;
        public DateTime MaxDate
        {
            get
            {
                return maxDate;
            }
            set
            {
                SetProperty(ref maxDate, value);
            }
        }

        #endregion

        #region ColdroomIsVisible

        private bool coldroomIsVisible = true;
        public bool ColdroomIsVisible
        {
            get
            {
                return coldroomIsVisible;
            }
            private set
            {
                SetProperty(ref coldroomIsVisible, value);
            }
        }

        #endregion

        #region SetpointIsVisible

        private bool setpointIsVisible = true;
        public bool SetpointIsVisible
        {
            get
            {
                return setpointIsVisible;
            }
            private set
            {
                SetProperty(ref setpointIsVisible, value);
            }
        }

        #endregion

        #region LimitsAreVisible

        private bool limitsAreVisible = false;
        public bool LimitsAreVisible
        {
            get
            {
                return limitsAreVisible;
            }
            private set
            {
                SetProperty(ref limitsAreVisible, value);
            }
        }

        #endregion

        #region EvaporatorIsVisible

        private bool evaporatorIsVisible = false;
        public bool EvaporatorIsVisible
        {
            get
            {
                // The stored flag is masked by the device type: on Bacchus_Mono_S3 this reads
                // false whatever was chosen, and SaveSwitchesMemory then stores that false.
                return (EvaporatorCanBeVisible && evaporatorIsVisible);
            }
            private set
            {
                SetProperty(ref evaporatorIsVisible, value);
            }
        }

        public bool EvaporatorCanBeVisible
        {
            get
            {
                // Bacchus_Mono_S3 gets no decoded evaporator samples in UpdateGraphs, only gap
                // padding, so the series is hidden for that type.
                return (Device.Instance.DeviceType != Communication.DeviceType.Bacchus_Mono_S3);
            }
        }

        #endregion

        #region CondenserIsVisible

        private bool condenserIsVisible = false;
        public bool CondenserIsVisible
        {
            get
            {
                // Same masking as EvaporatorIsVisible, via CondenserCanBeVisible.
                return (CondenserCanBeVisible && condenserIsVisible);
            }
            private set
            {
                SetProperty(ref condenserIsVisible, value);
            }
        }

        public bool CondenserCanBeVisible
        {
            get
            {
                // Bacchus_Mono_S2 gets no condenser samples apart from gap padding. Pharma does
                // decode a condenser value, but it is still kept off the chart and out of the PDF
                // plot.
                return (Device.Instance.DeviceType != Communication.DeviceType.Bacchus_Mono_S2 && Device.Instance.DeviceType != Communication.DeviceType.Pharma);
            }
        }

        #endregion

        #region AdditionalIsVisible

        private bool additionalIsVisible = false;
        public bool AdditionalIsVisible
        {
            get
            {
                // Masked by HasAdditionalSwitch, so a remembered true has no effect on devices
                // without the additional series.
                return (HasAdditionalSwitch && additionalIsVisible);
            }
            private set
            {
                SetProperty(ref additionalIsVisible, value);
            }
        }

        #endregion

        #region Chart

        private Chart chart;
        public Chart Chart
        {
            get
            {
                return chart;
            }
            set
            {
                // CreateGraph assigns a new LineChart each time rather than editing the current
                // one. The notification from this setter is what hands the new chart to the view.
                SetProperty(ref chart, value);
            }
        }

        #endregion

        #region CanUpdateGraphs

        /// <summary>
        /// Busy flag shared by UpdateGraphs, CreateGraph, CreatePdfChartEntries and UpdateDates:
        /// each sets it false while working and true afterwards. The scroll, zoom and switch
        /// handlers and the timer tick redraw only while it is true. Being a plain bool it starts
        /// false, so nothing is drawn until UpdateDates finishes.
        /// </summary>
        public bool CanUpdateGraphs
        {
            get;
            set;
        }

        #endregion

        #endregion

        /// <summary>
        /// Converts one series into chart entries. The Xamarin colour's 0-1 components are scaled
        /// to bytes, with the cast truncating. When showDates is set, an HH:mm label goes on every
        /// step-th entry. Example: 480 values give step 480/7 = 68 by integer division, labelling
        /// indices 0, 68, ..., 476, which is eight labels; fewer than 14 values give step 1, so
        /// every entry is labelled.
        /// </summary>
        private IEnumerable<Microcharts.Entry> CreateEntries(List<(DateTime Time, float Value)> values, Color color, bool showDates)
        {
            SKColor entryColor = new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255));
            List<Microcharts.Entry> entries = new List<Microcharts.Entry>();

            int step = Math.Max(values.Count / 7, 1);
            int i = 0;

            foreach ((DateTime Time, float Value) val in values)
            {
                if (showDates && i % step == 0)
                    entries.Add(new Microcharts.Entry(val.Value)
                    {
                        Color = entryColor,
                        Label = val.Time.ToString("HH:mm")
                    });
                else
                    entries.Add(new Microcharts.Entry(val.Value)
                    {
                        Color = entryColor
                    });

                i++;
            }

            return entries;
        }

        /// <summary>
        /// Non-Pharma devices with no board selected read from address 1; otherwise the selected
        /// board's address is used. Address 3 also makes UpdateGraphs use the secondary
        /// controller's probe source.
        /// </summary>
        private int BoardAddressToUse
        {
            get
            {
                if (Device.Instance.DeviceType != Communication.DeviceType.Pharma && SelectedBoard == null)
                    return 1;
                return SelectedBoard.Address;
            }
        }

        /// <summary>
        /// One series per dictionary, keyed by the day its samples belong to. UpdateGraphs clears
        /// all seven before each read, so each holds at most the current day, and CreateGraph
        /// flattens every key anyway. A list can be shorter than the others when the device type
        /// does not fill it for every sample.
        /// </summary>
        private Dictionary<DateTime, List<(DateTime, float)>> coldroomValues = new Dictionary<DateTime, List<(DateTime, float)>>();
        private Dictionary<DateTime, List<(DateTime, float)>> setpointValues = new Dictionary<DateTime, List<(DateTime, float)>>();
        private Dictionary<DateTime, List<(DateTime, float)>> lowLimitValues = new Dictionary<DateTime, List<(DateTime, float)>>();
        private Dictionary<DateTime, List<(DateTime, float)>> highLimitValues = new Dictionary<DateTime, List<(DateTime, float)>>();
        private Dictionary<DateTime, List<(DateTime, float)>> evaporatorValues = new Dictionary<DateTime, List<(DateTime, float)>>();
        private Dictionary<DateTime, List<(DateTime, float)>> condenserValues = new Dictionary<DateTime, List<(DateTime, float)>>();
        private Dictionary<DateTime, List<(DateTime, float)>> additionalValues = new Dictionary<DateTime, List<(DateTime, float)>>();

        /// <summary>
        /// Days the controller reports as logged. UpdateGraphs checks Date against them with exact
        /// DateTime equality, so a picked date must carry the same time of day as these entries.
        /// </summary>
        private List<DateTime> availableLogDays = new List<DateTime>();

        private SwitchesMemory switchesMemory = new SwitchesMemory();

        /// <summary>
        /// Times of day. timeMin and timeMax are the earliest and latest sample of the loaded day;
        /// timeBegin and timeEnd are the visible window, kept inside those bounds by every
        /// navigation method. All four are null when nothing is loaded, which disables scrolling
        /// and zooming.
        /// </summary>
        private TimeSpan? timeBegin;
        private TimeSpan? timeEnd;
        private TimeSpan? timeMin;
        private TimeSpan? timeMax;
        /// <summary>
        /// Window width in minutes: 240 by default, cut to the data span when the day's samples
        /// cover less, and recomputed from the clamped ends after each zoom.
        /// </summary>
        private double visibleMinutes;

        /// <summary>
        /// 100 ms debounce timer. Each Stop and Start restarts the countdown, and the tick stops
        /// the timer, so one quiet period yields one reload.
        /// </summary>
        private System.Timers.Timer chartsUpdateTimer;

        public GraphsViewModel()
        {
            // Stored switches are read on a background task, so the defaults apply for a short
            // time after construction. The loaded values go through the private setters, which
            // also notify the page.
            Task.Run(async () =>
            {
                string switchesMemoryStr = await SecureStorage.GetAsync("graph_switches_memory");
                // With no stored value, the defaults from the field initializers stay untouched.
                if (switchesMemoryStr != null)
                {
                    try
                    {
                        switchesMemory = JsonConvert.DeserializeObject<SwitchesMemory>(switchesMemoryStr);
                    }
                    catch (Exception)
                    {
                        // Unreadable JSON falls back to the defaults. They equal the field
                        // initializers, so the flags applied below are the same as for a first
                        // run.
                        switchesMemory = new SwitchesMemory();
                    }
                    ColdroomIsVisible = switchesMemory.Coldroom;
                    SetpointIsVisible = switchesMemory.Setpoint;
                    LimitsAreVisible = switchesMemory.Limits;
                    EvaporatorIsVisible = switchesMemory.Evaporator;
                    CondenserIsVisible = switchesMemory.Condenser;
                    AdditionalIsVisible = switchesMemory.Additional;
                }
            });

            ScrollBackCommand = new Command(() =>
            {
                ScrollBack();
            });

            ScrollForwardCommand = new Command(() =>
            {
                ScrollForward();
            });

            ZoomOutCommand = new Command(() =>
            {
                ZoomOut();
            });

            ZoomInCommand = new Command(() =>
            {
                ZoomIn();
            });

            ResetCommand = new Command(() =>
            {
                Reset();
            });

            CreatePDFCommand = new Command(async () =>
            {
                await CreatePdf();
            });

            // System.Timers.Timer repeats by default, so the Stop inside the tick is what makes it
            // fire once per restart. The tick arrives on a pool thread, so the reload is
            // marshalled to the main thread. If a read or draw is running, the tick is dropped,
            // not retried.
            chartsUpdateTimer = new System.Timers.Timer(100);
            chartsUpdateTimer.Elapsed += (sender, e) => Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                if (CanUpdateGraphs)
                    await UpdateGraphs();
                chartsUpdateTimer.Stop();
            });
        }

        /// <summary>
        /// Reads the selected day's log from the device and rebuilds all seven series. It resets
        /// the window and data and checks the date against availableLogDays. Then it fetches the
        /// encoded samples and decodes each one into series values while tracking first and last
        /// times and padding gaps. Finally it sets the initial window, stores the lists and
        /// redraws. It returns at once while CanUpdateGraphs is false, and the outer catch swallows
        /// any exception.
        /// </summary>
        private async Task UpdateGraphs()
        {
            if (CanUpdateGraphs)
            {
                CanUpdateGraphs = false;
                try
                {
                    // Clearing the window first disables scroll and zoom while the day reloads; an
                    // early exit leaves them disabled.
                    visibleMinutes = 240;
                    timeMin = timeBegin = timeMax = timeEnd = null;

                    coldroomValues.Clear();
                    setpointValues.Clear();
                    lowLimitValues.Clear();
                    highLimitValues.Clear();
                    evaporatorValues.Clear();
                    condenserValues.Clear();
                    additionalValues.Clear();
                    
                    try
                    {
                        // With no known log days nothing is read, and the chart is redrawn from
                        // the emptied series.
                        if (availableLogDays != null && availableLogDays.Count > 0)
                        {
                            if (!availableLogDays.Contains(Date))
                            {
                                await UserDialogs.Instance.AlertAsync("No logs available for the selected interval");
                                // CanUpdateGraphs has to be true again before CreateGraph, which
                                // returns at once while it is false; this redraw shows the cleared
                                // series.
                                CanUpdateGraphs = true;
                                CreateGraph();
                                return;
                            }
                            UserDialogs.Instance.ShowLoading("Reading logs...");
                            // The short await yields to the UI loop after the loading dialog is
                            // requested, before the device read starts.
                            await Task.Delay(100);

                            DateTime day = Date;

                            LogFileEncodedSamples allEncodedLogSamples = await Device.ReadLogSamplesOfDay(day, BoardAddressToUse);

                            // Address 3 selects the secondary controller's probe source and every
                            // other address the primary's. This decides which Pharma probe fills
                            // the coldroom series below.
                            PharmaThermostatProbeSource pharmaThermostatProbeSource = (BoardAddressToUse == 3) ? Device.Instance.PharmaSecondaryControllerThermostatProbeSource : Device.Instance.PharmaPrimaryControllerThermostatProbeSource;

                            // On a failed read the loading dialog is hidden for the alert, shown
                            // again, and hidden for good after this branch; the series stay empty.
                            if (allEncodedLogSamples == null || allEncodedLogSamples.Samples == null)
                            {
                                UserDialogs.Instance.HideLoading();
                                await UserDialogs.Instance.AlertAsync($"Unable to read logs from {day.Day}/{day.Month}/{day.Year}");
                                UserDialogs.Instance.ShowLoading("Reading logs...");
                                await Task.Delay(100);
                            }
                            else
                            {
                                List<(DateTime Time, float Value)> newColdroomValues = new List<(DateTime Time, float Value)>();
                                List<(DateTime Time, float Value)> newSetpointValues = new List<(DateTime Time, float Value)>();
                                List<(DateTime Time, float Value)> newLowLimitValues = new List<(DateTime Time, float Value)>();
                                List<(DateTime Time, float Value)> newHighLimitValues = new List<(DateTime Time, float Value)>();
                                List<(DateTime Time, float Value)> newEvaporatorValues = new List<(DateTime Time, float Value)>();
                                List<(DateTime Time, float Value)> newCondenserValues = new List<(DateTime Time, float Value)>();
                                List<(DateTime Time, float Value)> newAdditionalValues = new List<(DateTime Time, float Value)>();

                                // Reset here as well, so the minimum and maximum start from the
                                // first decoded sample.
                                timeMin = timeMax = null;

                                DateTime? previousEncodedSampleTime = null;
                                foreach (var encodedLogSample in allEncodedLogSamples.Samples)
                                {
                                    // Samples whose time cannot be extracted are skipped entirely:
                                    // they add no values and do not advance
                                    // previousEncodedSampleTime.
                                    DateTime? encodedSampleTime = Device.ExtractDateFromLogSample(encodedLogSample, day);
                                    if (encodedSampleTime != null)
                                    {
                                        // Minimum and maximum are tracked sample by sample instead
                                        // of taken from the first and last entries, so
                                        // out-of-order samples still give the true bounds. The gap
                                        // padding below compares each sample only with the one
                                        // before it.
                                        if (timeMin == null)
                                            timeMin = encodedSampleTime.Value.TimeOfDay;
                                        else
                                            timeMin = (timeMin > encodedSampleTime.Value.TimeOfDay) ? encodedSampleTime.Value.TimeOfDay : timeMin;

                                        if (timeMax == null)
                                            timeMax = encodedSampleTime.Value.TimeOfDay;
                                        else
                                            timeMax = (timeMax < encodedSampleTime.Value.TimeOfDay) ? encodedSampleTime.Value.TimeOfDay : timeMax;
                                        
                                        if (previousEncodedSampleTime != null)
                                        {
                                            var timeDifference = encodedSampleTime.Value.Subtract(previousEncodedSampleTime.Value);
                                            double differenceInSeconds = timeDifference.TotalSeconds;
                                            // A gap longer than 35 s is padded with zero-valued
                                            // entries every 30 s, so index-based plotting keeps
                                            // time roughly proportional and the gap shows as a
                                            // drop to zero. The count is ceil(gap/30) - 1.
                                            // Example: a 95 s gap gives ceil(3.17) - 1 = 3 entries
                                            // at +30, +60 and +90 s; a 60 s gap gives one entry at
                                            // +30 s; a 35 s gap gives none.
                                            if (differenceInSeconds > 35.0)
                                            {
                                                int numberOfEntriesToAdd = (int)Math.Ceiling(differenceInSeconds / 30.0) - 1;
                                                DateTime dateOfAddition = previousEncodedSampleTime.Value.AddSeconds(30.0);
                                                for (int i = 0; i < numberOfEntriesToAdd; i++)
                                                {
                                                    newColdroomValues.Add((dateOfAddition, 0.0f));
                                                    newSetpointValues.Add((dateOfAddition, 0.0f));
                                                    newLowLimitValues.Add((dateOfAddition, 0.0f));
                                                    newHighLimitValues.Add((dateOfAddition, 0.0f));
                                                    newEvaporatorValues.Add((dateOfAddition, 0.0f));
                                                    newCondenserValues.Add((dateOfAddition, 0.0f));
                                                    // The additional list is padded only on devices that
                                                    // have one, so it stays empty elsewhere.
                                                    if (HasAdditionalSwitch)
                                                        newAdditionalValues.Add((dateOfAddition, 0.0f));

                                                    dateOfAddition = dateOfAddition.AddSeconds(30.0);
                                                }
                                            }
                                        }

                                        // Setpoint and both limits are decoded for every device
                                        // type. A missing field becomes 0 rather than dropping the
                                        // point, which keeps these lists aligned with the sample
                                        // times.
                                        float? setpoint = Device.DecodeLogSampleIntoFloat(encodedLogSample, "SET_OP");
                                        newSetpointValues.Add((encodedSampleTime.Value, (setpoint == null) ? 0 : setpoint.Value));

                                        float? lowLimit = Device.DecodeLogSampleIntoFloat(encodedLogSample, "ALL");
                                        newLowLimitValues.Add((encodedSampleTime.Value, (lowLimit == null) ? 0 : lowLimit.Value));

                                        float? highLimit = Device.DecodeLogSampleIntoFloat(encodedLogSample, "ALH");
                                        newHighLimitValues.Add((encodedSampleTime.Value, (highLimit == null) ? 0 : highLimit.Value));
                                        
                                        // For Pharma, the coldroom series comes from whichever
                                        // probe the controller is configured to use. For any other
                                        // probe source no coldroom point is added for this sample,
                                        // so that list can end up shorter than the others.
                                        if (Device.Instance.DeviceType == Communication.DeviceType.Pharma)
                                        {
                                            float? pharmaPRTValue = Device.DecodeLogSampleIntoFloat(encodedLogSample, "S6_PTX_TH");
                                            float? pharmaNTCValue = Device.DecodeLogSampleIntoFloat(encodedLogSample, "S1_NTC");
                                            float? evaporatorValue = Device.DecodeLogSampleIntoFloat(encodedLogSample, "S2_NTC");
                                            float? condenserValue = Device.DecodeLogSampleIntoFloat(encodedLogSample, "S3_NTC");

                                            if (pharmaThermostatProbeSource == PharmaThermostatProbeSource.NTC)
                                                newColdroomValues.Add((encodedSampleTime.Value, (pharmaNTCValue == null) ? 0 : pharmaNTCValue.Value));
                                            else if (pharmaThermostatProbeSource == PharmaThermostatProbeSource.PT1000_T)
                                                newColdroomValues.Add((encodedSampleTime.Value, (pharmaPRTValue == null) ? 0 : pharmaPRTValue.Value));

                                            newEvaporatorValues.Add((encodedSampleTime.Value, (evaporatorValue == null) ? 0 : evaporatorValue.Value));
                                            newCondenserValues.Add((encodedSampleTime.Value, (condenserValue == null) ? 0 : condenserValue.Value));
                                        }
                                        else if (Device.Instance.DeviceType == Communication.DeviceType.Bacchus_Mono_S2)
                                        {
                                            float? coldroomValue = Device.DecodeLogSampleIntoFloat(encodedLogSample, "S1_NTC");
                                            float? evaporatorValue = Device.DecodeLogSampleIntoFloat(encodedLogSample, "S2_NTC");
                                            
                                            float coldroom = (coldroomValue == null) ? 0 : coldroomValue.Value;
                                            float evaporator = (evaporatorValue == null) ? 0 : evaporatorValue.Value;
                                            // Bacchus_Mono_S2 plots the mean of two probes as the
                                            // coldroom value and adds no evaporator point. A
                                            // missing probe counts as 0, so 4.0 plus a missing
                                            // reading gives 2.0.
                                            newColdroomValues.Add((encodedSampleTime.Value, (coldroom + evaporator) / 2));
                                        }
                                        else if (Device.Instance.DeviceType == Communication.DeviceType.Bacchus_Mono_S3)
                                        {
                                            float? coldroomValue = Device.DecodeLogSampleIntoFloat(encodedLogSample, "S1_NTC");
                                            float? condenserValue = Device.DecodeLogSampleIntoFloat(encodedLogSample, "S3_NTC");
                                            
                                            float coldroom = (coldroomValue == null) ? 0 : coldroomValue.Value;
                                            float condenser = (condenserValue == null) ? 0 : condenserValue.Value;
                                            // Bacchus_Mono_S3 averages two probes the same way and
                                            // adds no condenser point.
                                            newColdroomValues.Add((encodedSampleTime.Value, (coldroom + condenser) / 2));
                                        }
                                        else
                                        {
                                            // All other device types map three probes directly
                                            // onto the coldroom, evaporator and condenser series.
                                            float? coldroomValue = Device.DecodeLogSampleIntoFloat(encodedLogSample, "S1_NTC");
                                            newColdroomValues.Add((encodedSampleTime.Value, (coldroomValue == null) ? 0 : coldroomValue.Value));

                                            float? evaporatorValue = Device.DecodeLogSampleIntoFloat(encodedLogSample, "S2_NTC");
                                            newEvaporatorValues.Add((encodedSampleTime.Value, (evaporatorValue == null) ? 0 : evaporatorValue.Value));

                                            float? condenserValue = Device.DecodeLogSampleIntoFloat(encodedLogSample, "S3_NTC");
                                            newCondenserValues.Add((encodedSampleTime.Value, (condenserValue == null) ? 0 : condenserValue.Value));
                                        }

                                        if (HasAdditionalSwitch)
                                        {
                                            // The Pharma monitor has its own probe field. Both the
                                            // humidity and the Setpoint 2 device types read the
                                            // other field for the additional series.
                                            if (HasPharmaMonitor)
                                            {
                                                float? monitorValue = Device.DecodeLogSampleIntoFloat(encodedLogSample, "S5_PTX_MON");
                                                newAdditionalValues.Add((encodedSampleTime.Value, (monitorValue == null) ? 0 : monitorValue.Value));
                                            }
                                            else
                                            {
                                                float? rhValue = Device.DecodeLogSampleIntoFloat(encodedLogSample, "S4_RH");
                                                newAdditionalValues.Add((encodedSampleTime.Value, (rhValue == null) ? 0 : rhValue.Value));
                                            }
                                        }
                                        // Only decoded samples update the reference time used for
                                        // gap padding.
                                        previousEncodedSampleTime = encodedSampleTime.Value;
                                    }
                                }

                                // Announces the device-type-dependent evaporator visibility, which
                                // can change when a different device is connected.
                                OnPropertyChanged("EvaporatorCanBeVisible");

                                // The initial window starts at the first sample and shows 240
                                // minutes, or the whole day if its samples span less. Example:
                                // samples from 08:00 to 10:30 give a 150-minute window of
                                // 08:00-10:30. Samples from 00:00 to 23:59 give 00:00-04:00, and
                                // the rest is reached by scrolling.
                                visibleMinutes = 240;
                                timeBegin = timeMin;
                                // No decodable samples leave every bound null, which disables
                                // navigation.
                                if (timeBegin == null)
                                    timeEnd = null;
                                else
                                {
                                    var timeDifference = timeMax.Value.Subtract(timeMin.Value);
                                    double differenceInMinutes = timeDifference.TotalMinutes;
                                    if (differenceInMinutes < visibleMinutes)
                                        visibleMinutes = differenceInMinutes;
                                    timeEnd = timeBegin.Value.Add(TimeSpan.FromMinutes(visibleMinutes));
                                }
                                
                                OnPropertyChanged("ScrollBackEnabled");
                                OnPropertyChanged("ScrollForwardEnabled");
                                OnPropertyChanged("ZoomInEnabled");
                                OnPropertyChanged("ZoomOutEnabled");
                                
                                // Only non-empty lists are stored. A series the device type never
                                // filled has no key, and CreateGraph treats it as empty.
                                if (newColdroomValues.Count > 0)
                                    coldroomValues[day] = newColdroomValues;
                                if (newSetpointValues.Count > 0)
                                    setpointValues[day] = newSetpointValues;
                                if (newLowLimitValues.Count > 0)
                                    lowLimitValues[day] = newLowLimitValues;
                                if (newHighLimitValues.Count > 0)
                                    highLimitValues[day] = newHighLimitValues;
                                if (newEvaporatorValues.Count > 0)
                                    evaporatorValues[day] = newEvaporatorValues;
                                if (newCondenserValues.Count > 0)
                                    condenserValues[day] = newCondenserValues;
                                if (newAdditionalValues.Count > 0)
                                    additionalValues[day] = newAdditionalValues;
                            }
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    catch (Exception)
                    {
                        // A failure while reading or decoding re-enables updates and reports the
                        // date, then falls through to the redraw below.
                        CanUpdateGraphs = true;
                        UserDialogs.Instance.HideLoading();
                        await UserDialogs.Instance.AlertAsync($"Unable to read logs from {Date.Day}/{Date.Month}/{Date.Year}");
                    }
                    // Must come before CreateGraph, which refuses to run while the flag is false.
                    CanUpdateGraphs = true;

                    CreateGraph();
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Builds the on-screen LineChart from the stored series. Each series is flattened across
        /// its day keys and cut to Date+timeBegin..Date+timeEnd inclusive, or left whole when there
        /// is no window. The Y range covers only the visible series, and entries are added in a
        /// fixed order. CanUpdateGraphs is held false while this runs, and nothing is drawn if the
        /// flag is already false.
        /// </summary>
        private void CreateGraph()
        {
            if (!CanUpdateGraphs)
                return;
            CanUpdateGraphs = false;

            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listColdroomValues = coldroomValues.ToList();
            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listSetpointValues = setpointValues.ToList();
            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listLowLimitValues = lowLimitValues.ToList();
            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listHighLimitValues = highLimitValues.ToList();
            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listEvaporatorValues = evaporatorValues.ToList();
            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listCondenserValues = condenserValues.ToList();
            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listAdditionalValues = additionalValues.ToList();
            
            List<(DateTime Time, float Value)> allValuesOfCurrentDayForColdroom, allValuesOfCurrentDayForSetpoint, allValuesOfCurrentDayForLowLimit, allValuesOfCurrentDayForHighLimit, allValuesOfCurrentDayForEvaporator, allValuesOfCurrentDayForCondenser, allValuesOfCurrentDayForAdditional;

            // Window bounds are times of day added to Date, so they match only samples whose
            // DateTime falls on Date itself.
            if (timeBegin != null && timeEnd != null)
            {
                DateTime startTime = Date + timeBegin.Value;
                DateTime endTime = Date + timeEnd.Value;

                allValuesOfCurrentDayForColdroom = (listColdroomValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listColdroomValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
                allValuesOfCurrentDayForSetpoint = (listSetpointValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listSetpointValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
                allValuesOfCurrentDayForLowLimit = (listLowLimitValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listLowLimitValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
                allValuesOfCurrentDayForHighLimit = (listHighLimitValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listHighLimitValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
                allValuesOfCurrentDayForEvaporator = (listEvaporatorValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listEvaporatorValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
                allValuesOfCurrentDayForCondenser = (listCondenserValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listCondenserValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
                allValuesOfCurrentDayForAdditional = (listAdditionalValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listAdditionalValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
            }
            else
            {
                allValuesOfCurrentDayForColdroom = (listColdroomValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listColdroomValues.SelectMany(x => x.Value).ToList();
                allValuesOfCurrentDayForSetpoint = (listSetpointValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listSetpointValues.SelectMany(x => x.Value).ToList();
                allValuesOfCurrentDayForLowLimit = (listLowLimitValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listLowLimitValues.SelectMany(x => x.Value).ToList();
                allValuesOfCurrentDayForHighLimit = (listHighLimitValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listHighLimitValues.SelectMany(x => x.Value).ToList();
                allValuesOfCurrentDayForEvaporator = (listEvaporatorValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listEvaporatorValues.SelectMany(x => x.Value).ToList();
                allValuesOfCurrentDayForCondenser = (listCondenserValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listCondenserValues.SelectMany(x => x.Value).ToList();
                allValuesOfCurrentDayForAdditional = (listAdditionalValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listAdditionalValues.SelectMany(x => x.Value).ToList();
            }

            // Extremes are null for an empty series, so an empty series never pulls the range.
            float? minColdroomValue = (allValuesOfCurrentDayForColdroom.Count == 0) ? (float?)null : allValuesOfCurrentDayForColdroom.Min(x => x.Value);
            float? maxColdroomValue = (allValuesOfCurrentDayForColdroom.Count == 0) ? (float?)null : allValuesOfCurrentDayForColdroom.Max(x => x.Value);

            float? minSetpointValue = (allValuesOfCurrentDayForSetpoint.Count == 0) ? (float?)null : allValuesOfCurrentDayForSetpoint.Min(x => x.Value);
            float? maxSetpointValue = (allValuesOfCurrentDayForSetpoint.Count == 0) ? (float?)null : allValuesOfCurrentDayForSetpoint.Max(x => x.Value);

            float? minLowLimitValue = (allValuesOfCurrentDayForLowLimit.Count == 0) ? (float?)null : allValuesOfCurrentDayForLowLimit.Min(x => x.Value);
            float? maxLowLimitValue = (allValuesOfCurrentDayForLowLimit.Count == 0) ? (float?)null : allValuesOfCurrentDayForLowLimit.Max(x => x.Value);

            float? minHighLimitValue = (allValuesOfCurrentDayForHighLimit.Count == 0) ? (float?)null : allValuesOfCurrentDayForHighLimit.Min(x => x.Value);
            float? maxHighLimitValue = (allValuesOfCurrentDayForHighLimit.Count == 0) ? (float?)null : allValuesOfCurrentDayForHighLimit.Max(x => x.Value);

            float? minEvaporatorValue = (allValuesOfCurrentDayForEvaporator.Count == 0) ? (float?)null : allValuesOfCurrentDayForEvaporator.Min(x => x.Value);
            float? maxEvaporatorValue = (allValuesOfCurrentDayForEvaporator.Count == 0) ? (float?)null : allValuesOfCurrentDayForEvaporator.Max(x => x.Value);

            float? minCondenserValue = (allValuesOfCurrentDayForCondenser.Count == 0) ? (float?)null : allValuesOfCurrentDayForCondenser.Min(x => x.Value);
            float? maxCondenserValue = (allValuesOfCurrentDayForCondenser.Count == 0) ? (float?)null : allValuesOfCurrentDayForCondenser.Max(x => x.Value);

            float? minAdditionalValue = (allValuesOfCurrentDayForAdditional.Count == 0) ? (float?)null : allValuesOfCurrentDayForAdditional.Min(x => x.Value);
            float? maxAdditionalValue = (allValuesOfCurrentDayForAdditional.Count == 0) ? (float?)null : allValuesOfCurrentDayForAdditional.Max(x => x.Value);

            // The range starts from large sentinels and folds in only the series whose switch is
            // on, so hidden series do not stretch the axis. Example: coldroom 2..6 and setpoint 4
            // visible, with the limits at -5..15 hidden, give 2..6, shown as 0..8 after the ±2
            // margin.
            float? maxValue = -1000000000;
            if (ColdroomIsVisible)
            {
                if (maxColdroomValue != null)
                    maxValue = Math.Max(maxValue.Value, maxColdroomValue.Value);
            }
            if (SetpointIsVisible)
            {
                if (maxSetpointValue != null)
                    maxValue = Math.Max(maxValue.Value, maxSetpointValue.Value);
            }
            if (LimitsAreVisible)
            {
                if (maxLowLimitValue != null)
                    maxValue = Math.Max(maxValue.Value, maxLowLimitValue.Value);
                if (maxHighLimitValue != null)
                    maxValue = Math.Max(maxValue.Value, maxHighLimitValue.Value);
            }
            if (EvaporatorIsVisible)
            {
                if (maxEvaporatorValue != null)
                    maxValue = Math.Max(maxValue.Value, maxEvaporatorValue.Value);
            }
            if (CondenserIsVisible)
            {
                if (maxCondenserValue != null)
                    maxValue = Math.Max(maxValue.Value, maxCondenserValue.Value);
            }
            if (AdditionalIsVisible)
            {
                if (maxAdditionalValue != null)
                    maxValue = Math.Max(maxValue.Value, maxAdditionalValue.Value);
            }

            float? minValue = 1000000000;
            if (ColdroomIsVisible)
            {
                if (minColdroomValue != null)
                    minValue = Math.Min(minValue.Value, minColdroomValue.Value);
            }
            if (SetpointIsVisible)
            {
                if (minSetpointValue != null)
                    minValue = Math.Min(minValue.Value, minSetpointValue.Value);
            }
            if (LimitsAreVisible)
            {
                if (minLowLimitValue != null)
                    minValue = Math.Min(minValue.Value, minLowLimitValue.Value);
                if (minHighLimitValue != null)
                    minValue = Math.Min(minValue.Value, minHighLimitValue.Value);
            }
            if (EvaporatorIsVisible)
            {
                if (minEvaporatorValue != null)
                    minValue = Math.Min(minValue.Value, minEvaporatorValue.Value);
            }
            if (CondenserIsVisible)
            {
                if (minCondenserValue != null)
                    minValue = Math.Min(minValue.Value, minCondenserValue.Value);
            }
            if (AdditionalIsVisible)
            {
                if (minAdditionalValue != null)
                    minValue = Math.Min(minValue.Value, minAdditionalValue.Value);
            }

            // The order sets both drawing order and which series carries the time labels.
            // showDates is true only for the first visible series, tested against the switches of
            // the series added before it. The high limit never gets labels, because the low limit
            // always comes before it.
            List<IEnumerable<Microcharts.Entry>> entries = new List<IEnumerable<Microcharts.Entry>>();
            if (ColdroomIsVisible)
                entries.Add(CreateEntries(allValuesOfCurrentDayForColdroom, Color.FromHex("#4A4A4A"), true));
            if (SetpointIsVisible)
                entries.Add(CreateEntries(allValuesOfCurrentDayForSetpoint, Color.FromHex("#00FF00"), !(ColdroomIsVisible)));
            if (LimitsAreVisible)
            {
                entries.Add(CreateEntries(allValuesOfCurrentDayForLowLimit, Color.FromHex("#0000FF"), !(ColdroomIsVisible || SetpointIsVisible)));
                entries.Add(CreateEntries(allValuesOfCurrentDayForHighLimit, Color.FromHex("#FF0000"), false));
            }
            if (EvaporatorIsVisible)
                entries.Add(CreateEntries(allValuesOfCurrentDayForEvaporator, Color.FromHex("#4A88FF"), !(ColdroomIsVisible || SetpointIsVisible || LimitsAreVisible)));
            if (CondenserIsVisible)
                entries.Add(CreateEntries(allValuesOfCurrentDayForCondenser, Color.FromHex("#FF6600"), !(ColdroomIsVisible || SetpointIsVisible || LimitsAreVisible || EvaporatorIsVisible)));
            if (AdditionalIsVisible)
            {
                // The colour follows the additional source. The three flags hold for disjoint
                // device types, and AdditionalIsVisible implies one of them, so exactly one branch
                // applies.
                if (HasHumiditySwitch)
                    entries.Add(CreateEntries(allValuesOfCurrentDayForAdditional, Color.FromHex("#990099"), !(ColdroomIsVisible || SetpointIsVisible || LimitsAreVisible || EvaporatorIsVisible || CondenserIsVisible)));
                else if (HasSecondSetpointSwitch)
                    entries.Add(CreateEntries(allValuesOfCurrentDayForAdditional, Color.FromHex("#AA9C00"), !(ColdroomIsVisible || SetpointIsVisible || LimitsAreVisible || EvaporatorIsVisible || CondenserIsVisible)));
                else if (HasPharmaMonitor)
                    entries.Add(CreateEntries(allValuesOfCurrentDayForAdditional, Color.FromHex("#B24DFF"), !(ColdroomIsVisible || SetpointIsVisible || LimitsAreVisible || EvaporatorIsVisible || CondenserIsVisible)));
            }

            SKTypeface font = null;
            // The font family comes from the app resource ChartsFontFaceName, converted from
            // OnPlatform<string> to the value for the running platform. An empty name leaves
            // Typeface null, and the chart uses its own default.
            var fontResName = (OnPlatform<string>)Application.Current.Resources["ChartsFontFaceName"];
            string fontName = "";
            if (fontResName != null)
                fontName = (string)fontResName;

            if (!string.IsNullOrEmpty(fontName))
                font = SKTypeface.FromFamilyName(fontName, SKTypefaceStyle.Normal);

            // The ±2 margin on the Y range leaves room above the highest and below the lowest
            // plotted value.
            Chart = new LineChart
            {
                EntriesCollection = entries,
                PointMode = PointMode.None,
                LineMode = LineMode.Straight,
                LineSize = 2,
                MaxValue = maxValue.Value + 2,
                MinValue = minValue.Value - 2,
                Typeface = font,
                ShowYLabelOnAllRows = true,
                YUnitMeasure = "°C",
                LineAreaAlpha = 0,
                YLinesOffset = 15
            };

            CanUpdateGraphs = true;
        }

        /// <summary>
        /// Gathers the data for the PDF, filtering by the window exactly as CreateGraph does. Min
        /// and max cover all series regardless of the on-screen switches, with the additional
        /// series counted only when the device has one. While CanUpdateGraphs is false it returns
        /// null lists and a zero range; otherwise it holds the flag false while it runs.
        /// </summary>
        private void CreatePdfChartEntries(out float min, out float max, out List<(DateTime Time, float Value)> crValues, out List<(DateTime Time, float Value)> sValues, out List<(DateTime Time, float Value)> llValues, out List<(DateTime Time, float Value)> hlValues, out List<(DateTime Time, float Value)> eValues, out List<(DateTime Time, float Value)> cValues, out List<(DateTime Time, float Value)> aValues)
        {
            // Out parameters must be assigned before any return, including the early one just
            // below.
            max = 0;
            min = 0;
            crValues = null;
            sValues = null;
            llValues = null;
            hlValues = null;
            eValues = null;
            cValues = null;
            aValues = null;

            if (!CanUpdateGraphs)
                return;
            CanUpdateGraphs = false;

            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listColdroomValues = coldroomValues.ToList();
            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listSetpointValues = setpointValues.ToList();
            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listLowLimitValues = lowLimitValues.ToList();
            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listHighLimitValues = highLimitValues.ToList();
            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listEvaporatorValues = evaporatorValues.ToList();
            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listCondenserValues = condenserValues.ToList();
            List<KeyValuePair<DateTime, List<(DateTime Time, float Value)>>> listAdditionalValues = additionalValues.ToList();
            
            if (timeBegin != null && timeEnd != null)
            {
                DateTime startTime = Date + timeBegin.Value;
                DateTime endTime = Date + timeEnd.Value;

                crValues = (listColdroomValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listColdroomValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
                sValues = (listSetpointValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listSetpointValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
                llValues = (listLowLimitValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listLowLimitValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
                hlValues = (listHighLimitValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listHighLimitValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
                eValues = (listEvaporatorValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listEvaporatorValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
                cValues = (listCondenserValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listCondenserValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
                aValues = (listAdditionalValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listAdditionalValues.SelectMany(x => x.Value).Where(x => (x.Time >= startTime && x.Time <= endTime)).ToList();
            }
            else
            {
                crValues = (listColdroomValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listColdroomValues.SelectMany(x => x.Value).ToList();
                sValues = (listSetpointValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listSetpointValues.SelectMany(x => x.Value).ToList();
                llValues = (listLowLimitValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listLowLimitValues.SelectMany(x => x.Value).ToList();
                hlValues = (listHighLimitValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listHighLimitValues.SelectMany(x => x.Value).ToList();
                eValues = (listEvaporatorValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listEvaporatorValues.SelectMany(x => x.Value).ToList();
                cValues = (listCondenserValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listCondenserValues.SelectMany(x => x.Value).ToList();
                aValues = (listAdditionalValues.Count == 0) ? new List<(DateTime Time, float Value)>() : listAdditionalValues.SelectMany(x => x.Value).ToList();
            }

            float? minColdroomValue = (crValues.Count == 0) ? (float?)null : crValues.Min(x => x.Value);
            float? maxColdroomValue = (crValues.Count == 0) ? (float?)null : crValues.Max(x => x.Value);

            float? minSetpointValue = (sValues.Count == 0) ? (float?)null : sValues.Min(x => x.Value);
            float? maxSetpointValue = (sValues.Count == 0) ? (float?)null : sValues.Max(x => x.Value);

            float? minLowLimitValue = (llValues.Count == 0) ? (float?)null : llValues.Min(x => x.Value);
            float? maxLowLimitValue = (llValues.Count == 0) ? (float?)null : llValues.Max(x => x.Value);

            float? minHighLimitValue = (hlValues.Count == 0) ? (float?)null : hlValues.Min(x => x.Value);
            float? maxHighLimitValue = (hlValues.Count == 0) ? (float?)null : hlValues.Max(x => x.Value);

            float? minEvaporatorValue = (eValues.Count == 0) ? (float?)null : eValues.Min(x => x.Value);
            float? maxEvaporatorValue = (eValues.Count == 0) ? (float?)null : eValues.Max(x => x.Value);

            float? minCondenserValue = (cValues.Count == 0) ? (float?)null : cValues.Min(x => x.Value);
            float? maxCondenserValue = (cValues.Count == 0) ? (float?)null : cValues.Max(x => x.Value);

            float? minAdditionalValue = (aValues.Count == 0) ? (float?)null : aValues.Min(x => x.Value);
            float? maxAdditionalValue = (aValues.Count == 0) ? (float?)null : aValues.Max(x => x.Value);

            // The PDF range folds in every series that has data, ignoring the switches, so it
            // spans every curve CreatePdf draws. The sentinels are replaced by the first non-null
            // extreme.
            max = -1000000000;

            if (maxColdroomValue != null)
                max = Math.Max(max, maxColdroomValue.Value);
            if (maxSetpointValue != null)
                max = Math.Max(max, maxSetpointValue.Value);
            if (maxLowLimitValue != null)
                max = Math.Max(max, maxLowLimitValue.Value);
            if (maxHighLimitValue != null)
                max = Math.Max(max, maxHighLimitValue.Value);
            if (maxEvaporatorValue != null)
                max = Math.Max(max, maxEvaporatorValue.Value);
            if (maxCondenserValue != null)
                max = Math.Max(max, maxCondenserValue.Value);
            if (HasAdditionalSwitch)
            {
                if (maxAdditionalValue != null)
                    max = Math.Max(max, maxAdditionalValue.Value);
            }

            min = 1000000000;

            if (minColdroomValue != null)
                min = Math.Min(min, minColdroomValue.Value);
            if (minSetpointValue != null)
                min = Math.Min(min, minSetpointValue.Value);
            if (minLowLimitValue != null)
                min = Math.Min(min, minLowLimitValue.Value);
            if (minHighLimitValue != null)
                min = Math.Min(min, minHighLimitValue.Value);
            if (minEvaporatorValue != null)
                min = Math.Min(min, minEvaporatorValue.Value);
            if (minCondenserValue != null)
                min = Math.Min(min, minCondenserValue.Value);
            if (HasAdditionalSwitch)
            {
                if (minAdditionalValue != null)
                    min = Math.Min(min, minAdditionalValue.Value);
            }
            
            CanUpdateGraphs = true;
        }

        /// <summary>
        /// Copies the current switch states into switchesMemory and writes them as JSON to secure
        /// storage on a background task. The write is not awaited, so the try covers only the copy
        /// and the task start. The Evaporator, Condenser and Additional getters are masked by
        /// device capability, so the stored value is false whenever the current device cannot show
        /// that series.
        /// </summary>
        private void SaveSwitchesMemory()
        {
            try
            {
                switchesMemory.Coldroom = ColdroomIsVisible;
                switchesMemory.Setpoint = SetpointIsVisible;
                switchesMemory.Limits = LimitsAreVisible;
                switchesMemory.Evaporator = EvaporatorIsVisible;
                switchesMemory.Condenser = CondenserIsVisible;
                switchesMemory.Additional = AdditionalIsVisible;

                Task.Run(async () =>
                {
                    await SecureStorage.SetAsync("graph_switches_memory", JsonConvert.SerializeObject(switchesMemory));
                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Each Set method acts only on a real change: it updates the flag, saves all six switches
        /// and redraws at once unless a read or draw holds CanUpdateGraphs. In that case the change
        /// shows at the next redraw, which reads the flags afresh.
        /// </summary>
        public void SetColdroomIsVisible(bool isVisible)
        {
            if (isVisible != ColdroomIsVisible)
            {
                ColdroomIsVisible = isVisible;
                SaveSwitchesMemory();
                if (CanUpdateGraphs)
                    CreateGraph();
            }
        }

        public void SetSetpointIsVisible(bool isVisible)
        {
            if (isVisible != SetpointIsVisible)
            {
                SetpointIsVisible = isVisible;
                SaveSwitchesMemory();
                if (CanUpdateGraphs)
                    CreateGraph();
            }
        }

        public void SetLimitsAreVisible(bool areVisible)
        {
            if (areVisible != LimitsAreVisible)
            {
                LimitsAreVisible = areVisible;
                SaveSwitchesMemory();
                if (CanUpdateGraphs)
                    CreateGraph();
            }
        }

        public void SetEvaporatorIsVisible(bool isVisible)
        {
            if (isVisible != EvaporatorIsVisible)
            {
                EvaporatorIsVisible = isVisible;
                SaveSwitchesMemory();
                if (CanUpdateGraphs)
                    CreateGraph();
            }
        }

        public void SetCondenserIsVisible(bool isVisible)
        {
            if (isVisible != CondenserIsVisible)
            {
                CondenserIsVisible = isVisible;
                SaveSwitchesMemory();
                if (CanUpdateGraphs)
                    CreateGraph();
            }
        }

        public void SetAdditionalIsVisible(bool isVisible)
        {
            if (isVisible != AdditionalIsVisible)
            {
                AdditionalIsVisible = isVisible;
                SaveSwitchesMemory();
                if (CanUpdateGraphs)
                    CreateGraph();
            }
        }

        /// <summary>
        /// Stop followed by Start restarts the 100 ms countdown; the null check covers calls made
        /// before the constructor has created the timer.
        /// </summary>
        private void StartUpdateGraphsTimer()
        {
            if (chartsUpdateTimer != null)
            {
                chartsUpdateTimer.Stop();
                chartsUpdateTimer.Start();
            }
        }

        /// <summary>
        /// Fetches the days that have logs, bounds the date picker to them and selects the latest
        /// day, which then loads through the debounce timer. CanUpdateGraphs stays false for the
        /// whole method, so timer ticks and redraws during it are ignored. Any exception is
        /// swallowed.
        /// </summary>
        public async Task UpdateDates()
        {
            CanUpdateGraphs = false;
            try
            {
                availableLogDays = await Device.GetLogDays();

                if (availableLogDays == null)
                {
                    // Without a day list the picker is pinned to today; UpdateGraphs later finds
                    // no known days and reads nothing.
                    MaxDate = DateTime.Today;
                    MinDate = DateTime.Today;
                    Date = DateTime.Today;
                }
                else
                {
                    DateTime min = availableLogDays.Min();
                    DateTime max = availableLogDays.Max();
                    
                    MaxDate = max;
                    MinDate = min;

                    // Date is set off the main thread after a 50 ms pause. The timer is restarted
                    // explicitly so the latest day loads even when Date already held that value
                    // and its setter did not restart it. The tick later checks CanUpdateGraphs,
                    // which this method sets true at its end.
                    await Task.Run(async () =>
                    {
                        await Task.Delay(50);
                        Date = max;
                        StartUpdateGraphsTimer();
                    });
                }
            }
            catch (Exception)
            {

            }
            
            // Both assignments come after the catch, so a failed query still marks the data as
            // read and re-enables updates.
            DataRead = true;
            CanUpdateGraphs = true;
        }

        /// <summary>
        /// Moves the window back by half its width without changing the width, clamping at the
        /// first sample. Example: window 10:00-14:00 (240 min) with timeMin 08:30 would start at
        /// 08:00, is clamped to 08:30 and so ends at 12:30.
        /// </summary>
        private void ScrollBack()
        {
            if (timeBegin == null || timeEnd == null || timeMin == null || timeMax == null)
                return;
            // Already at the first sample, matching ScrollBackEnabled being false.
            if (timeBegin.Value == timeMin.Value)
                return;
            
            TimeSpan begin = timeBegin.Value - TimeSpan.FromMinutes(visibleMinutes / 2);
            if (begin < timeMin.Value)
                begin = timeMin.Value;

            timeBegin = begin;
            timeEnd = timeBegin.Value + TimeSpan.FromMinutes(visibleMinutes);
            
            if (CanUpdateGraphs)
                CreateGraph();

            // The Enabled properties are computed, so they are announced again after every move.
            OnPropertyChanged("ScrollBackEnabled");
            OnPropertyChanged("ScrollForwardEnabled");
            OnPropertyChanged("ZoomInEnabled");
            OnPropertyChanged("ZoomOutEnabled");
        }

        /// <summary>
        /// Forward counterpart: the end moves by half the width and clamps at the last sample, then
        /// the start is recomputed from the width. Example: 08:00-12:00 with timeMax 13:00 would
        /// move to 10:00-14:00 and is clamped to 09:00-13:00.
        /// </summary>
        private void ScrollForward()
        {
            if (timeBegin == null || timeEnd == null || timeMin == null || timeMax == null)
                return;
            if (timeEnd.Value == timeMax.Value)
                return;
            
            TimeSpan end = timeEnd.Value + TimeSpan.FromMinutes(visibleMinutes / 2);
            if (end > timeMax.Value)
                end = timeMax.Value;
            
            timeEnd = end;
            timeBegin = timeEnd.Value - TimeSpan.FromMinutes(visibleMinutes);
            
            if (CanUpdateGraphs)
                CreateGraph();

            OnPropertyChanged("ScrollBackEnabled");
            OnPropertyChanged("ScrollForwardEnabled");
            OnPropertyChanged("ZoomInEnabled");
            OnPropertyChanged("ZoomOutEnabled");
        }

        /// <summary>
        /// Widens the window by half its width on each side, doubling it, then clamps each end
        /// separately and recomputes visibleMinutes from what remains. Example: 10:00-12:00 (120
        /// min) becomes 09:00-13:00 (240 min); with timeMin 09:30 it becomes 09:30-13:00 and
        /// visibleMinutes 210.
        /// </summary>
        private void ZoomOut()
        {
            if (timeBegin == null || timeEnd == null || timeMin == null || timeMax == null)
                return;
            if (timeBegin.Value == timeMin.Value && timeEnd.Value == timeMax.Value)
                return;
            
            
            TimeSpan tsToSubtract = TimeSpan.FromMinutes(visibleMinutes / 2);

            // Lifted nullable arithmetic and comparisons; both operands are non-null here because
            // of the guard above.
            TimeSpan? begin = timeBegin - tsToSubtract;
            TimeSpan? end = timeEnd + tsToSubtract;

            if (begin < timeMin.Value)
                begin = timeMin.Value;
            if (end > timeMax.Value)
                end = timeMax.Value;

            timeBegin = begin;
            timeEnd = end;
            
            visibleMinutes = (timeEnd.Value - timeBegin.Value).TotalMinutes;
            
            if (CanUpdateGraphs)
                CreateGraph();

            OnPropertyChanged("ScrollBackEnabled");
            OnPropertyChanged("ScrollForwardEnabled");
            OnPropertyChanged("ZoomInEnabled");
            OnPropertyChanged("ZoomOutEnabled");
        }

        /// <summary>
        /// Narrows the window by a quarter of its width on each side, halving it around the same
        /// centre. Example: 10:00-14:00 (240 min) becomes 11:00-13:00 (120 min). Widths under 6
        /// minutes are refused, as in ZoomInEnabled.
        /// </summary>
        private void ZoomIn()
        {
            if (timeBegin == null || timeEnd == null || timeMin == null || timeMax == null || visibleMinutes / 2 < 3.0)
                return;
            
            TimeSpan tsToSubtract = TimeSpan.FromMinutes(visibleMinutes / 4);

            TimeSpan? begin = timeBegin + tsToSubtract;
            TimeSpan? end = timeEnd - tsToSubtract;

            if (begin < timeMin.Value)
                begin = timeMin.Value;
            if (end > timeMax.Value)
                end = timeMax.Value;

            timeBegin = begin;
            timeEnd = end;
            
            visibleMinutes = (timeEnd.Value - timeBegin.Value).TotalMinutes;
            
            if (CanUpdateGraphs)
                CreateGraph();

            OnPropertyChanged("ScrollBackEnabled");
            OnPropertyChanged("ScrollForwardEnabled");
            OnPropertyChanged("ZoomInEnabled");
            OnPropertyChanged("ZoomOutEnabled");
        }

        /// <summary>
        /// Returns to the initial window: the first sample plus 240 minutes, or the full span when
        /// that is shorter. The work is skipped when the width is already 240 within 0.001 minute
        /// and the window starts at timeMin. The tolerance is needed because widths are doubles
        /// produced by repeated halving and doubling.
        /// </summary>
        private void Reset()
        {
            if (timeBegin == null || timeEnd == null || timeMin == null || timeMax == null)
                return;
            if (Math.Abs(visibleMinutes - 240.0) < 0.001 && timeBegin.Value == timeMin.Value)
                return;
            
            visibleMinutes = 240;
            timeBegin = timeMin;
            if (timeBegin == null)
                timeEnd = null;
            else
            {
                double differenceInMinutes = (timeMax.Value - timeMin.Value).TotalMinutes;
                if (differenceInMinutes < visibleMinutes)
                    visibleMinutes = differenceInMinutes;
                timeEnd = timeBegin.Value.Add(TimeSpan.FromMinutes(visibleMinutes));
            }
            
            if (CanUpdateGraphs)
                CreateGraph();

            OnPropertyChanged("ScrollBackEnabled");
            OnPropertyChanged("ScrollForwardEnabled");
            OnPropertyChanged("ZoomInEnabled");
            OnPropertyChanged("ZoomOutEnabled");
        }

        /// <summary>
        /// Saves the PDF in a fixed two-level subfolder of the storage path, named from model,
        /// serial number and programming time. It asks before replacing an existing file and adds a
        /// report entry for this device and programming time unless a matching one exists. It
        /// returns false only when the overwrite is declined; other failures propagate to
        /// CreatePdf.
        /// </summary>
        private async Task<bool> SavePdfDocument(PdfDocument document)
        {
            IFileHelper fileHelper = DependencyService.Get<IFileHelper>();

            fileHelper.RequestStorageAccess();

            // These device-info values name the file and identify the report entry; the
            // programming time string also supplies the entry's date.
            string modelToSave = Communication.Device.Instance.DeviceInfos.Model;
            string serialNumberToSave = Communication.Device.Instance.DeviceInfos.SerialNumber;
            string dateTimeToSave = Communication.Device.Instance.DeviceInfos.ProgrammingDateTime;
            int dealerId = Communication.Device.Instance.DeviceInfos.DealerId;

            string fileName = modelToSave + "_" + serialNumberToSave + "_" + dateTimeToSave + ".pdf";

            string directoryPath = fileHelper.GetStoragePath();
            // Without a platform storage path, the application-data folder is used, created if
            // missing.
            if (directoryPath == null)
                directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            
            directoryPath = System.IO.Path.Combine(directoryPath, "SolvoRo", "prt");

            if (!System.IO.Directory.Exists(directoryPath))
                System.IO.Directory.CreateDirectory(directoryPath);

            string filePath = System.IO.Path.Combine(directoryPath, fileName);
            // An overwrite is confirmed, then the old file is deleted before the new one is
            // written. Declining returns false, so CreatePdf shows no success toast and the report
            // list is left unchanged.
            if (System.IO.File.Exists(filePath))
            {
                bool shouldContinue = await UserDialogs.Instance.ConfirmAsync("Graph PDF already exists.\nDo you want to continue deleting the existing graph?");
                if (!shouldContinue)
                    return false;

                System.IO.File.Delete(filePath);
            }
            
            List<ReportEntry> reportEntries = ReportEntry.LoadReportEntries();
            // An entry counts as existing when model and serial number match ignoring case, the
            // dealer id matches, and the entry's date formatted as yyyyMMdd_HHmmss equals the
            // programming time string. This relies on the programming time using that same layout.
            if (reportEntries.FirstOrDefault(x => (x.Model.Equals(modelToSave, StringComparison.InvariantCultureIgnoreCase) && x.SerialNumber.Equals(serialNumberToSave, StringComparison.InvariantCultureIgnoreCase) &&
                                                                x.DealerId == dealerId && x.Date.ToString("yyyyMMdd_HHmmss") == dateTimeToSave)) == null)
            {
                // The value of the OF1 parameter, when the device returns it, is stored with the
                // new report entry; a null list or a missing item leaves it null.
                List<ParameterItem> parameters = await Communication.Device.GetParameters(false, 1);
                float? of1 = null;
                if (parameters != null)
                {
                    ParameterItem of1Item = parameters.FirstOrDefault(x => x.Name.Equals("OF1", StringComparison.InvariantCultureIgnoreCase));
                    if (of1Item != null)
                        of1 = of1Item.Value;
                }
                // Parses the yyyyMMdd_HHmmss layout by position: characters 0-3 are the year, 4-5
                // the month, 6-7 the day, 9-10 the hour, 11-12 the minute and 13-14 the second,
                // with the separator at index 8 skipped. A string in another layout throws here,
                // and CreatePdf shows its error alert.
                DateTime currentDateTime = new DateTime(int.Parse(dateTimeToSave.Substring(0, 4)), int.Parse(dateTimeToSave.Substring(4, 2)), int.Parse(dateTimeToSave.Substring(6, 2)), int.Parse(dateTimeToSave.Substring(9, 2)), int.Parse(dateTimeToSave.Substring(11, 2)), int.Parse(dateTimeToSave.Substring(13, 2)));
                reportEntries.Add(new ReportEntry
                {
                    Date = currentDateTime,
                    Model = modelToSave,
                    SerialNumber = serialNumberToSave,
                    DealerId = dealerId,
                    ParameterOF1 = of1
                });
                ReportEntry.SaveReportEntries(reportEntries);
            }

            // The file is written only after the report list has been updated.
            document.Save(filePath);
            return true;
        }
        
        /// <summary>
        /// Builds a one-page landscape PDF of the current window. It gathers the series and their
        /// common range and picks the longest series as the time reference. Title, legend and axes
        /// are then laid out, each shrinking a shared rectangle, and every series is plotted into
        /// what remains. It will not run while another PDF is being built, or when the device has
        /// no programming time, since that string names the file and dates the report entry.
        /// </summary>
        private async Task CreatePdf()
        {
            if (IsGeneratingPDF)
                return;

            if (string.IsNullOrEmpty(Communication.Device.Instance.DeviceInfos.ProgrammingDateTime))
            {
                await UserDialogs.Instance.AlertAsync("Flex not programmed.\nProgram Flex to generate a graph");
                return;
            }

            try
            {
                IsGeneratingPDF = true;

                // The font resolver is installed once and then reused by later documents.
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new FontResolver();
                
                CreatePdfChartEntries(out float min, out float max, out var coldroomValues, out var setpointValues, out var lowLimitValues, out var highLimitValues, out var evaporatorValues, out var condenserValues, out var additionalValues);
                // Same ±2 margin as the on-screen chart, so the extreme curves do not touch the
                // plot edges.
                min -= 2;
                max += 2;
                
                // The series with the most points supplies the title date and the X-axis times.
                // Ties keep the earlier candidate, and series the device cannot show are left out
                // of the choice.
                var primaryList = coldroomValues;
                if (setpointValues.Count > primaryList.Count)
                    primaryList = setpointValues;
                if (lowLimitValues.Count > primaryList.Count)
                    primaryList = lowLimitValues;
                if (highLimitValues.Count > primaryList.Count)
                    primaryList = highLimitValues;
                if (EvaporatorCanBeVisible && evaporatorValues.Count > primaryList.Count)
                    primaryList = evaporatorValues;
                if (CondenserCanBeVisible && condenserValues.Count > primaryList.Count)
                    primaryList = condenserValues;
                if (HasAdditionalSwitch && additionalValues.Count > primaryList.Count)
                    primaryList = additionalValues;

                PdfDocument document = new PdfDocument();
                document.Info.Title = "TallaRix Industry Chart";
                document.Info.Author = "TORVATRO";

                PdfPage page = document.AddPage();
                page.Orientation = Didstopia.PDFSharp.PageOrientation.Landscape;
                XGraphics gfx = XGraphics.FromPdfPage(page);
                // The drawing area starts 30 points in from the top-left corner. PrintTitle,
                // PrintLegend and PrintAxes take it by ref, and each removes the band it used.
                XRect rect = new XRect(new XPoint(30, 30), new XSize(gfx.PageSize.Width - 30, gfx.PageSize.Height - 60));
                
                // An empty reference series leaves the date out of the subtitle.
                PrintTitle(gfx, ref rect, (primaryList.Count > 0) ? primaryList[0].Time.ToString("dd.MM.yyyy") : "");
                PrintLegend(gfx, ref rect);
                PrintAxes(gfx, ref rect, min, max, primaryList);
                
                // Later calls draw over earlier ones, so the setpoint and the two limits end up on
                // top of the probe curves. At most one of the three conditional additional-series
                // calls runs, because their flags are mutually exclusive.
                PrintValues(gfx, rect, coldroomValues, XColor.FromArgb(74, 74, 74), min, max);
                if (EvaporatorCanBeVisible)
                    PrintValues(gfx, rect, evaporatorValues, XColor.FromArgb(74, 136, 255), min, max);
                if (CondenserCanBeVisible)
                    PrintValues(gfx, rect, condenserValues, XColor.FromArgb(255, 102, 0), min, max);
                if (HasHumiditySwitch)
                    PrintValues(gfx, rect, additionalValues, XColor.FromArgb(153, 0, 153), min, max);
                PrintValues(gfx, rect, setpointValues, XColor.FromArgb(0, 255, 0), min, max);
                if (HasSecondSetpointSwitch)
                    PrintValues(gfx, rect, additionalValues, XColor.FromArgb(170, 160, 0), min, max);
                if (HasPharmaMonitor)
                    PrintValues(gfx, rect, additionalValues, XColor.FromArgb(178, 77, 255), min, max);
                PrintValues(gfx, rect, lowLimitValues, XColor.FromArgb(0, 0, 255), min, max);
                PrintValues(gfx, rect, highLimitValues, XColor.FromArgb(255, 0, 0), min, max);

                var saved = await SavePdfDocument(document);
                
                await Task.Delay(1000);

                // The toast appears only after a real save; a declined overwrite ends silently.
                if (saved)
                {
                    var toastConfig = new ToastConfig("PDF correctly generated");
                    toastConfig.Position = ToastPosition.Bottom;
                    UserDialogs.Instance.Toast(toastConfig);
                }
            }
            catch (Exception)
            {
                // Any exception from gathering, layout, saving or the report list ends here, and
                // the finally block still clears IsGeneratingPDF.
                await UserDialogs.Instance.AlertAsync("Unable to generate PDF", "Error");
            }
            finally
            {
                IsGeneratingPDF = false;
            }
        }

        /// <summary>
        /// Draws a centred title and a bold subtitle with model, serial number and chart date. It
        /// then moves the rectangle's top down past both lines, plus 15 points between them and 30
        /// below, and shrinks the height by the same amount so the bottom edge stays put.
        /// </summary>
        private void PrintTitle(XGraphics gfx, ref XRect availableRect, string chartDate)
        {
            string title = "TEST REPORT";
            string subtitle = $"Model: {Device.Instance.DeviceInfos.Model} - S/N: {Device.Instance.DeviceInfos.SerialNumber} - {chartDate}";

            XFont titleFont = new XFont("Roboto", 12, XFontStyle.Regular, new XPdfFontOptions(Didstopia.PDFSharp.Pdf.PdfFontEncoding.Unicode));
            XFont subtitleFont = new XFont("Roboto", 12, XFontStyle.Bold, new XPdfFontOptions(Didstopia.PDFSharp.Pdf.PdfFontEncoding.Unicode));

            XSize titleSize = gfx.MeasureString(title, titleFont);
            XSize subtitleSize = gfx.MeasureString(subtitle, subtitleFont);
            gfx.DrawString(title, titleFont, Didstopia.PDFSharp.Drawing.XBrushes.DarkSlateGray, availableRect.X + (availableRect.Width - titleSize.Width) / 2, availableRect.Y);
            gfx.DrawString(subtitle, subtitleFont, Didstopia.PDFSharp.Drawing.XBrushes.DarkSlateGray, availableRect.X + (availableRect.Width - subtitleSize.Width) / 2, availableRect.Y + titleSize.Height + 15);

            availableRect.Y += titleSize.Height + 15 + subtitleSize.Height + 30;
            availableRect.Height -= (titleSize.Height + 15 + subtitleSize.Height + 30);
        }

        /// <summary>
        /// Draws one legend row along the bottom of the rectangle. Each series gets a short
        /// coloured dash, 40% of the 50-point slot, followed by its label starting at half the
        /// slot, and then x advances by the slot plus the label width. The row is centred using
        /// totalLength, built from the same labels and conditions. Afterwards the rectangle's
        /// height is cut so it ends 30 points above the legend row.
        /// </summary>
        private void PrintLegend(XGraphics gfx, ref XRect availableRect)
        {
            XFont font = new XFont("Roboto", 12, XFontStyle.Regular, new XPdfFontOptions(Didstopia.PDFSharp.Pdf.PdfFontEncoding.Unicode));

            // Measure height
            XSize shape = gfx.MeasureString("00", font);
            // Row height is measured from a two-digit sample, and each dash is drawn at half that
            // height so it lines up with the vertically centred labels.
            double height = shape.Height;
            double heightHalf = height / 2.0;

            // Measure width of text
            double dashSize = 50;
            shape = gfx.MeasureString(ColdroomSwitchName, font);
            double coldroomTextSize = dashSize + shape.Width + 50;
            shape = gfx.MeasureString("Setpoint", font);
            double setpointTextSize = coldroomTextSize + shape.Width + 50;
            shape = gfx.MeasureString("Low limit", font);
            double lowLimitTextSize = setpointTextSize + shape.Width + 50;
            shape = gfx.MeasureString("High limit", font);
            double highLimitTextSize = lowLimitTextSize + shape.Width;
            double totalLength = highLimitTextSize;
            if (EvaporatorCanBeVisible)
            {
                shape = gfx.MeasureString(EvaporatorSwitchName, font);
                totalLength += dashSize + shape.Width;
            }
            if (CondenserCanBeVisible)
            {
                shape = gfx.MeasureString(CondenserSwitchName, font);
                totalLength += dashSize + shape.Width;
            }
            if (HasAdditionalSwitch)
            {
                shape = gfx.MeasureString(AdditionalSwitchName, font);
                totalLength += dashSize + shape.Width;
            }

            // The row starts where the measured total width is centred, and sits flush with the
            // rectangle's bottom edge.
            double x = availableRect.Left + (availableRect.Width - totalLength) / 2;
            double y = availableRect.Bottom - height;
            
            // "Coldroom"
            string coldroomStr = ColdroomSwitchName;
            XSize size = gfx.MeasureString(coldroomStr, font);
            XColor color = XColor.FromArgb(0, 0, 0);
            XPen pen = new XPen(color);
            gfx.DrawLine(pen, new XPoint(x, y + heightHalf), new XPoint(x + dashSize * 0.4, y + heightHalf));
            gfx.DrawString(coldroomStr, font, Didstopia.PDFSharp.Drawing.XBrushes.DarkSlateGray, new XRect(x + dashSize * 0.5, y, size.Width, size.Height), new XStringFormat { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Center });

            x += dashSize + size.Width;

            // "Setpoint"
            string setpointStr = "Setpoint";
            size = gfx.MeasureString(setpointStr, font);
            color = XColor.FromArgb(0, 255, 0);
            pen = new XPen(color);
            gfx.DrawLine(pen, new XPoint(x, y + heightHalf), new XPoint(x + dashSize * 0.4, y + heightHalf));
            gfx.DrawString(setpointStr, font, Didstopia.PDFSharp.Drawing.XBrushes.DarkSlateGray, new XRect(x + dashSize * 0.5, y, size.Width, size.Height), new XStringFormat { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Center });

            x += dashSize + size.Width;

            // "Low limit"
            string lowLimitStr = "Low limit";
            size = gfx.MeasureString(lowLimitStr, font);
            color = XColor.FromArgb(66, 164, 244);
            pen = new XPen(color);
            gfx.DrawLine(pen, new XPoint(x, y + heightHalf), new XPoint(x + dashSize * 0.4, y + heightHalf));
            gfx.DrawString(lowLimitStr, font, Didstopia.PDFSharp.Drawing.XBrushes.DarkSlateGray, new XRect(x + dashSize * 0.5, y, size.Width, size.Height), new XStringFormat { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Center });

            x += dashSize + size.Width;

            // "High limit"
            string highLimitStr = "High limit";
            size = gfx.MeasureString(highLimitStr, font);
            color = XColor.FromArgb(239, 43, 43);
            pen = new XPen(color);
            gfx.DrawLine(pen, new XPoint(x, y + heightHalf), new XPoint(x + dashSize * 0.4, y + heightHalf));
            gfx.DrawString(highLimitStr, font, Didstopia.PDFSharp.Drawing.XBrushes.DarkSlateGray, new XRect(x + dashSize * 0.5, y, size.Width, size.Height), new XStringFormat { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Center });

            x += dashSize + size.Width;

            if (EvaporatorCanBeVisible)
            {
                // "Evaporator"
                string evaporatorStr = EvaporatorSwitchName;
                size = gfx.MeasureString(evaporatorStr, font);
                color = XColor.FromArgb(10, 10, 219);
                pen = new XPen(color);
                gfx.DrawLine(pen, new XPoint(x, y + heightHalf), new XPoint(x + dashSize * 0.4, y + heightHalf));
                gfx.DrawString(evaporatorStr, font, Didstopia.PDFSharp.Drawing.XBrushes.DarkSlateGray, new XRect(x + dashSize * 0.5, y, size.Width, size.Height), new XStringFormat { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Center });

                x += dashSize + size.Width;
            }
            if (CondenserCanBeVisible)
            {
                // "Condenser"
                string condenserStr = CondenserSwitchName;
                size = gfx.MeasureString(condenserStr, font);
                color = XColor.FromArgb(255, 170, 0);
                pen = new XPen(color);
                gfx.DrawLine(pen, new XPoint(x, y + heightHalf), new XPoint(x + dashSize * 0.4, y + heightHalf));
                gfx.DrawString(condenserStr, font, Didstopia.PDFSharp.Drawing.XBrushes.DarkSlateGray, new XRect(x + dashSize * 0.5, y, size.Width, size.Height), new XStringFormat { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Center });

                x += dashSize + size.Width;
            }
            if (HasAdditionalSwitch)
            {
                // "Additional"
                string additionalStr = AdditionalSwitchName;
                size = gfx.MeasureString(additionalStr, font);
                // Same colour per additional source as the one CreatePdf uses to plot it.
                color = HasHumiditySwitch ? XColor.FromArgb(153, 0, 153) : (HasSecondSetpointSwitch ? XColor.FromArgb(170, 160, 0) : XColor.FromArgb(178, 77, 255));
                pen = new XPen(color);
                gfx.DrawLine(pen, new XPoint(x, y + heightHalf), new XPoint(x + dashSize * 0.4, y + heightHalf));
                gfx.DrawString(additionalStr, font, Didstopia.PDFSharp.Drawing.XBrushes.DarkSlateGray, new XRect(x + dashSize * 0.5, y, size.Width, size.Height), new XStringFormat { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Center });

                x += dashSize + size.Width;
            }

            // Only the height changes: the legend keeps its place at the bottom while later
            // drawing stops 30 points above it.
            availableRect.Height = (availableRect.Bottom - height - 30 - availableRect.Y);
        }

        /// <summary>
        /// Draws the temperature labels and horizontal grid, the vertical axis, the time labels
        /// with vertical grid lines, and the horizontal axis. It then shrinks the rectangle to the
        /// plot area between the two label columns and above the time row, and shades it.
        /// PrintValues maps values into exactly this rectangle, and the labels line up with the
        /// curves because both use the same min and max.
        /// </summary>
        private void PrintAxes(XGraphics gfx, ref XRect availableRect, float min, float max, List<(DateTime Time, float Value)> values)
        {
            XFont font = new XFont("Roboto", 12, XFontStyle.Regular, new XPdfFontOptions(Didstopia.PDFSharp.Pdf.PdfFontEncoding.Unicode));
            
            // Cell sizes come from template strings. measureXAxis, sized for the widest expected
            // temperature text, sets the temperature column width and, plus 10, the row pitch.
            // measureYAxis, sized for a time text plus 10, sets the time-label cell width.
            XSize measureXAxis = gfx.MeasureString("-000.0 °C", font);
            measureXAxis.Height += 10;
            XSize measureYAxis = gfx.MeasureString("00:00", font);
            measureYAxis.Width += 10;
            XPen lightLinePen = new XPen(XColors.LightGray);
            XPen darkLinePen = new XPen(XColors.DarkSlateGray);
            XPoint origin = new XPoint(availableRect.Left, availableRect.Bottom - measureYAxis.Height - 10);

            double availableYSpace = origin.Y - availableRect.Top;
            double singlePoint = measureXAxis.Height;
            // The row count fills the available height, and the step spreads max-min evenly over
            // it, with labels counting up from min at the origin. Example: 400 points of height at
            // a 24-point pitch give 16 rows; a 20 °C range gives a 1.25 °C step, so labels run
            // min, min+1.25, ..., max at the top.
            int maxNumberOfYPoints = (int)Math.Floor(availableYSpace / singlePoint);
            float maxMinusMinValue = max - min;
            // Temperature labels and grid are skipped when the range is within 0.1 of zero.
            if (Math.Abs(maxMinusMinValue) > 0.1)
            {
                float step = maxMinusMinValue / maxNumberOfYPoints;
                for (int i = 0; i <= maxNumberOfYPoints; i++)
                {
                    double drawingY = origin.Y - (singlePoint * i);
                    float value = min + (step * i);
                    string valueStr = value.ToString("0.0") + " °C";
                    gfx.DrawString(valueStr, font, Didstopia.PDFSharp.Drawing.XBrushes.DarkSlateGray, new XRect(origin.X, drawingY - singlePoint / 2, measureXAxis.Width, measureXAxis.Height), new XStringFormat { Alignment = XStringAlignment.Far, LineAlignment = XLineAlignment.Center });
                    gfx.DrawLine(lightLinePen, new XPoint(origin.X + measureXAxis.Width + 10, drawingY), new XPoint(availableRect.Right - measureXAxis.Width - 10, drawingY));
                }
            }
            // The vertical axis is drawn even when the labels were skipped.
            gfx.DrawLine(darkLinePen, new XPoint(origin.X + measureXAxis.Width + 10, origin.Y), new XPoint(origin.X + measureXAxis.Width + 10, availableRect.Top));

            // Time labels need at least two samples. The tick count is how many label cells fit,
            // plus one, capped by the number of samples; when capped, the spacing widens to fill
            // the width. Tick times are evenly spaced from the first sample. Example: 700 points
            // of width with 40-point cells give 18 ticks, and over a 4-hour span the step is
            // 14400/18 = 800 s, so labels are 13 min 20 s apart.
            if (values.Count > 1)
            {
                double availableXSpace = (availableRect.Width - (measureXAxis.Width + 10) * 2);
                double singlePointXSpace = measureYAxis.Width;
                int maxNumberOfXPoints = (int)(availableXSpace / singlePointXSpace) + 1;
                int effectiveNumberOfXPoints = Math.Min(maxNumberOfXPoints, values.Count);
                if (maxNumberOfXPoints != effectiveNumberOfXPoints)
                    singlePointXSpace = (availableXSpace / effectiveNumberOfXPoints);
                DateTime minTime = values[0].Time;
                double step = (values.Last().Time - minTime).TotalSeconds / (double)effectiveNumberOfXPoints;

                XPoint XPointOrigin = new XPoint(availableRect.Left + measureXAxis.Width + 10, availableRect.Bottom - measureYAxis.Height);

                for (int j = 0; j < effectiveNumberOfXPoints; j++)
                {
                    double drawingX = XPointOrigin.X + (singlePointXSpace * j) - measureYAxis.Width / 2;
                    DateTime curTime = minTime.AddSeconds(step * j);
                    string timeStr = curTime.ToString("HH:mm");
                    gfx.DrawString(timeStr, font, Didstopia.PDFSharp.Drawing.XBrushes.DarkSlateGray, new XRect(drawingX, XPointOrigin.Y, measureYAxis.Width, measureYAxis.Height), new XStringFormat { Alignment = XStringAlignment.Center, LineAlignment = XLineAlignment.Center });
                    // The first tick sits on the vertical axis, so it gets no extra grid line.
                    if (j > 0)
                        gfx.DrawLine(lightLinePen, new XPoint(drawingX + measureYAxis.Width / 2, availableRect.Bottom - measureYAxis.Height - 10), new XPoint(drawingX + measureYAxis.Width / 2, availableRect.Top));
                }
            }
            
            gfx.DrawLine(darkLinePen, new XPoint(availableRect.Left + measureXAxis.Width + 10, availableRect.Bottom - measureYAxis.Height - 10), new XPoint(availableRect.Right - measureXAxis.Width - 10, availableRect.Bottom - measureYAxis.Height - 10));

            // The plot area loses the temperature column width on both sides, so the right margin
            // mirrors the left, and its bottom moves up above the time row.
            availableRect.X += (measureXAxis.Width + 10);
            availableRect.Width -= ((measureXAxis.Width + 10) * 2);
            availableRect.Height = availableRect.Bottom - measureYAxis.Height - 10 - availableRect.Y;

            // An alpha of 10 out of 255 gives the plot area only a faint tint.
            gfx.DrawRectangle(new XSolidBrush(XColor.FromArgb(10, 0, 0, 0)), availableRect);
        }

        /// <summary>
        /// Draws one series as a polyline across the plot rectangle. Points are spaced by index,
        /// not by time: the first sits at the left edge, the last at the right, each
        /// width/(count-1) apart. Time stays roughly proportional because UpdateGraphs pads gaps
        /// with 30-second entries. Y is the value's fraction of min..max, measured up from the
        /// bottom. Example: min 0, max 20, height 300 and value 5 give 0.25, drawn 75 points above
        /// the bottom.
        /// </summary>
        private void PrintValues(XGraphics gfx, XRect availableRect, List<(DateTime Time, float Value)> values, XColor color, float min, float max)
        {
            // A polyline needs two points, so shorter series draw nothing.
            if (values.Count < 2)
                return;

            float maxMinusMinValue = max - min;
            double availXAxis = availableRect.Width / Math.Max(values.Count - 1, 1);

            XPen pen = new XPen(color);
            List<XPoint> points = new List<XPoint>();
            for (int i = 0; i < values.Count; i++)
            {
                float perc = (values[i].Value - min) / maxMinusMinValue;
                double drawingX = (availableRect.X + availXAxis * i);
                double drawingCurY = perc * availableRect.Height;
                points.Add(new XPoint(drawingX, availableRect.Bottom - drawingCurY));
            }
            
            gfx.DrawLines(pen, points.ToArray());
        }
    }
}
