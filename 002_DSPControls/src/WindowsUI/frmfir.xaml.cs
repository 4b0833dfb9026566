/*
 * A WPF window that edits the FIR filter of one output channel. It holds a list of parametric
 * bands plus high-pass and low-pass settings, and most edits end in CalcFIR, which builds
 * coefficients through FirFilterEngine and hands them to the ctrFIR control. The coefficient,
 * bypass and tap-count properties read from the group store when GroupID is above zero and from
 * the device store otherwise, and setters copy each value to every linked channel. The header
 * constructor sets the channel state that these properties and the file dialogs use. Settings can
 * be exported to and imported from a JSON file, and import stops if the file's sample rate differs
 * from the current one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;
using System.Windows.Input;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;
using Microsoft.Win32;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DSP.Controls.WindowsUI
{
    public partial class frmFIR : Window
    {
        public delegate void EQbandChange(tag_module_header hdr, int[] chl, EQ_CMD paraChange);
        public event EQbandChange? EvnChangevalue;

        /// <summary>
        /// Raised only by ctrFIR_evnBypassChange, which passes the inner control's bypass change on
        /// to whoever owns this window.
        /// </summary>
        public delegate void cmdBypassChange();
        public event cmdBypassChange? evnBypassChange;

        /// <summary>
        /// Header naming the device, group and channel; it is set only by the header constructor,
        /// and every store lookup below is indexed through it.
        /// </summary>
        tag_module_header modData;

        /// <summary>
        /// Channels linked to this one, from ManageDSP.GetChannelLink; the setters below write each
        /// value to these channels as well as the current one.
        /// </summary>
        public int[] chLink;
        public float[] firData;
        /// <summary>
        /// The getter reads only the current channel; the setter writes the current channel first
        /// and then each linked channel, so an empty link array updates just one channel.
        /// </summary>
        public float[] fir_coefs
        {
            set
            {
                if (modData.GroupID > 0)
                    ManageGroup.arrFIRgroupData[modData.GroupID].OutputFIRdata[modData.chindex].fir_coefs = value;
                else DSPdata.arrFIRdata[modData.DeviceID].OutputFIRdata[modData.chindex].fir_coefs = value;
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0) ManageGroup.arrFIRgroupData[modData.GroupID].OutputFIRdata[chLink[i]].fir_coefs = value;
                        else DSPdata.arrFIRdata[modData.DeviceID].OutputFIRdata[chLink[i]].fir_coefs = value;
                    }
                }
            }
            get
            {
                if (modData.GroupID > 0)
                    return ManageGroup.arrFIRgroupData[modData.GroupID].OutputFIRdata[modData.chindex].fir_coefs;
                else return DSPdata.arrFIRdata[modData.DeviceID].OutputFIRdata[modData.chindex].fir_coefs;
            }
        }

        /// <summary>
        /// Same store choice and link rule as fir_coefs, applied to the FirBypass byte of the
        /// output data.
        /// </summary>
        byte FIRbypass
        {
            set
            {
                if (modData.GroupID > 0)
                    ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].FirBypass = value;
                else DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].FirBypass = value;
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0) ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].FirBypass = value;
                        else DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].FirBypass = value;
                    }
                }
            }
            get
            {
                if (modData.GroupID > 0)
                    return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].FirBypass;
                else return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].FirBypass;
            }
        }

        /// <summary>
        /// Tap count taken from the model data of the group or device; CalcFIR passes it to the
        /// generator as the filter length, and export saves it.
        /// </summary>
        int FIRtabs
        {
            get
            {
                if (modData.GroupID > 0)
                    return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_FIR;
                else return DSPdata.arrDevice[modData.DeviceID].ModelData.Output_FIR;
            }
        }

        /// <summary>
        /// Sample rate in Hz; the header constructor replaces the default with the model value
        /// times 1000, so a model value of 96 gives 96000.
        /// </summary>
        int sampleRate = 48000;

        /// <summary>
        /// Becomes true only as the last step of the header constructor.
        /// </summary>
        public bool FrmCreateSuccess = false;

        /// <summary>
        /// Bands shown by MainItemsControl and read by CalcFIR; the constructor replaces this
        /// instance before binding it, and import clears it in place so the binding stays on the
        /// same collection.
        /// </summary>
        public ObservableCollection<EQbandParam> FIRbandList = [];

        /// <summary>
        /// JSON shape used by import and export; System.Text.Json uses the property names as keys
        /// by default, so renaming a property stops older files from loading that value.
        /// ChannelIndex and FirTabs are written on export but not checked on import.
        /// </summary>
        private sealed class FirParamFile
        {
            public int ChannelIndex { get; set; }
            public int FirTabs { get; set; }
            public int SampleRate { get; set; }
            public int HpfFreq { get; set; }
            public int HpfSlope { get; set; }
            public int HpfType { get; set; }
            public int LpfFreq { get; set; }
            public int LpfSlope { get; set; }
            public int LpfType { get; set; }
            public List<FirBandFile> Bands { get; set; } = [];
        }

        /// <summary>
        /// One entry per band, carrying the same five values as EQbandParam.
        /// </summary>
        private sealed class FirBandFile
        {
            public int Band { get; set; }
            public double Freq { get; set; }
            public double Gain { get; set; }
            public double QValue { get; set; }
            public double PhaseShift { get; set; }
        }

        /// <summary>
        /// Builds only the controls; modData keeps its default value and chLink is not assigned.
        /// </summary>
        public frmFIR()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent must run first so the named controls exist before they are filled
        /// and bound.
        /// </summary>
        public frmFIR(tag_module_header hdr)
        {
            InitializeComponent();
            modData = hdr;
            chLink = ManageDSP.GetChannelLink(hdr);
            // chindex is zero-based, so channel index 0 is shown as "1" and the title becomes "FIR
            // CH 1".
            txtCH.Text = (modData.chindex + 1).ToString();
            Title = "FIR CH " + txtCH.Text;
            sampleRate = DSPdata.arrDevice[modData.DeviceID].ModelData.SampleRate * 1000;
            ctrFIR.CreateFIR(modData);
            FIRbandList = new ObservableCollection<EQbandParam>();
            MainItemsControl.ItemsSource = FIRbandList;
            // AddBand itself does not run CalcFIR, so these four default bands produce no
            // coefficients until an edit or the Calc button.
            for (int i = 0; i < 4; i++) AddBand();  //initial 4 bands

            FrmCreateSuccess = true;
        }

        public void UpdateFIR()
        {
            ctrFIR.UpdateData();
        }

        public void UpdateBypass()
        {
            ctrFIR.UpdateBypass();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void frmHeader_evnExit()
        {
            Close();
        }

        /// <summary>
        /// DragMove throws unless the left button is down, so the check comes before it.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void frmHeader_evnMinisize()
        {
            WindowState = WindowState.Minimized;
        }

        private void ctrFIR_evnBypassChange()
        {
            evnBypassChange?.Invoke();
        }

        #region "---------- validation -----------"

        /// <summary>
        /// Selecting all text on focus lets typing replace the old value instead of inserting into
        /// it.
        /// </summary>
        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tbox)
                tbox.SelectAll();
        }

        /// <summary>
        /// Only the characters of each text composition are tested; setting e.Handled to true drops
        /// them before they reach the box.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            //allow input number 0-9 and minus(-) and point(.)
            Regex regex = new("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Digits only, so the frequency boxes hold non-negative integers; an empty box still fails
        /// int.TryParse, and CalcFIR then skips the calculation.
        /// </summary>
        private void NumberFreqValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            //allow input number 0-9 
            Regex regex = new("[^0-9]");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Together with SelectAddress, the first click on an unfocused box selects its whole text
        /// instead of placing the caret.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox tbox)
            {
                if (!tbox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    e.Handled = true;
                    tbox.Focus();
                }
            }
        }

        #endregion

        private void cmdCalc_Click(object sender, RoutedEventArgs e)
        {
            CalcFIR();
        }

        private void cmdAddBand_Click(object sender, RoutedEventArgs e)
        {
            AddBand();
        }

        /// <summary>
        /// Clamps the order to 6..48: 60 becomes 48, 3 becomes 6, and text that is not an integer
        /// becomes "6". No recalculation follows.
        /// </summary>
        private void txtOrder_LostFocus(object sender, RoutedEventArgs e)
        {
            if (int.TryParse((sender as TextBox)?.Text, out var value))
            {
                if (value < 6) value = 6;
                else if (value > 48) value = 48;
                (sender as TextBox)!.Text = value.ToString();
            }
            else (sender as TextBox)!.Text = "6";
        }

        private void cboHPFOrder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalcFIR();
        }

        private void cboLPFOrder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalcFIR();
        }

        private void cboHPF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalcFIR();
        }

        private void cboLPF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalcFIR();
        }

        /// <summary>
        /// A TextBox binding normally updates its source only when focus leaves, so the value is
        /// pushed into the bound band first; otherwise CalcFIR would read the old value.
        /// </summary>
        private void OnUIValueChanged(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is TextBox tb)
            {
                tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
            else if (e.OriginalSource is ComboBox cb)
            {
                var selectionChangedEvent = cb.GetBindingExpression(Selector.SelectedItemProperty);
                selectionChangedEvent?.UpdateSource();
            }

            CalcFIR();
        }

        /// <summary>
        /// The edited text is committed before recalculating. Tab stays unhandled so focus still
        /// moves, while Up and Down are marked handled.
        /// </summary>
        private void ItemsControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key is Key.Tab or Key.Up or Key.Down)
            {
                if (e.OriginalSource is TextBox tb)
                {
                    var bindingExpression = tb.GetBindingExpression(TextBox.TextProperty);
                    bindingExpression?.UpdateSource();
                }

                CalcFIR();
                // Handled is true for Up and Down and false for Tab.
                e.Handled = e.Key != Key.Tab;
            }
        }

        private void UIElement_Changed(object sender, RoutedEventArgs e)
        {
            CalcFIR();
        }

        /// <summary>
        /// Scrolling over a band box commits its text and recalculates; the event stays unhandled
        /// and the value itself is not stepped here.
        /// </summary>
        private void MainItemsControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.OriginalSource is TextBox tb)
            {
                var bindingExpression = tb.GetBindingExpression(TextBox.TextProperty);
                bindingExpression?.UpdateSource();
            }

            CalcFIR();
        }

        /// <summary>
        /// The wheel steps the frequency by 100, or 1000 with Ctrl held, then clamps to 20..20000:
        /// 19950 plus 100 gives 20000, and 120 minus 100 gives 20. Marking the event handled keeps
        /// the list from scrolling. Text that is not an integer leaves everything unchanged.
        /// </summary>
        private void FreqTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is TextBox tb && int.TryParse(tb.Text, out var value))
            {
                int step = (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) ? 1000 : 100;

                if (e.Delta > 0) value += step;
                else value -= step;

                if (value < 20) value = 20;
                else if (value > 20000) value = 20000;

                tb.Text = value.ToString();
                tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                CalcFIR();

                e.Handled = true;
            }
        }

        /// <summary>
        /// Tab commits and recalculates but lets focus move. Up and Down step and clamp exactly as
        /// the mouse wheel does.
        /// </summary>
        private void FreqTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox tb)
            {
                if (e.Key == Key.Tab)
                {
                    tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                    CalcFIR();
                    e.Handled = false;
                }
                else if (e.Key is Key.Up or Key.Down)
                {
                    if (int.TryParse(tb.Text, out var value))
                    {
                        int step = (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) ? 1000 : 100;

                        if (e.Key == Key.Up) value += step;
                        else value -= step;

                        if (value < 20) value = 20;
                        else if (value > 20000) value = 20000;

                        tb.Text = value.ToString();
                        tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                        CalcFIR();

                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Import reads the file as UTF-8 and deserializes it. A null result or a sample-rate
        /// mismatch stops before any control changes. Any read or JSON error is shown as a message,
        /// and controls already set before that error keep their new values.
        /// </summary>
        private void cmdImport_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Filter = "Zentavex FIR file (*.dff)|*.dff",
                DefaultExt = "dff",
                FileName = $"FIR_Param_CH{modData.chindex + 1}.dff"
            };

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    var jsonText = File.ReadAllText(dlg.FileName, Encoding.UTF8);
                    var data = JsonSerializer.Deserialize<FirParamFile>(jsonText);
                    if (data == null)
                    {
                        MessageBox.Show("Invalid FIR parameter file.", "FIR Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Coefficients depend on the sample rate, so a file saved at another rate is
                    // refused instead of being converted.
                    if (data.SampleRate != sampleRate)
                    {
                        MessageBox.Show($"Sample rate mismatch. File: {data.SampleRate} Hz, Current: {sampleRate} Hz",
                            "FIR Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    txtHPFFreq.Text = data.HpfFreq.ToString();
                    txtLPFFreq.Text = data.LpfFreq.ToString();
                    // Setting the filter types and slopes can raise the SelectionChanged handlers,
                    // which recalculate with the bands not yet replaced. The CalcFIR at the end
                    // runs with the imported bands.
                    cboHPF.SelectedIndex = data.HpfType;
                    cboLPF.SelectedIndex = data.LpfType;
                    // Slopes are matched by item text. If no item matches, the helper leaves the
                    // current selection unchanged.
                    SelectComboBoxItemByContent(cboHPFOrder, data.HpfSlope);
                    SelectComboBoxItemByContent(cboLPFOrder, data.LpfSlope);

                    FIRbandList.Clear();
                    // A file with "Bands": null overwrites the empty-list initializer, so the null
                    // check is needed. In that case the band list stays empty.
                    if (data.Bands != null)
                    {
                        foreach (var b in data.Bands)
                        {
                            // Band numbers come from the file as they are and are not renumbered.
                            FIRbandList.Add(new EQbandParam
                            {
                                Band = b.Band,
                                Freq = b.Freq,
                                Gain = b.Gain,
                                QValue = b.QValue,
                                PhaseShift = b.PhaseShift
                            });
                        }
                    }

                    CalcFIR();
                    MessageBox.Show("Import FIR parameter completed.", "FIR Import", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "FIR Import", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Export builds the file from the current controls and band list and writes indented UTF-8
        /// JSON. A frequency box that is empty makes int.Parse throw, and the catch below shows
        /// that as an error.
        /// </summary>
        private void cmdExport_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SaveFileDialog
            {
                Filter = "Zentavex FIR file (*.dff)|*.dff",
                DefaultExt = "dff",
                FileName = $"FIR_Param_CH{modData.chindex + 1}.dff"
            };

            if (dlg.ShowDialog() == true)
            {
                try
                {
                // With no slope item selected, the slope is saved as 6.
                var data = new FirParamFile
                {
                    ChannelIndex = modData.chindex,
                    FirTabs = FIRtabs,
                    SampleRate = sampleRate,
                    HpfFreq = int.Parse(txtHPFFreq.Text),
                    HpfSlope = int.Parse((cboHPFOrder.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "6"),
                    HpfType = cboHPF.SelectedIndex,
                    LpfFreq = int.Parse(txtLPFFreq.Text),
                    LpfSlope = int.Parse((cboLPFOrder.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "6"),
                    LpfType = cboLPF.SelectedIndex,
                    Bands = FIRbandList
                        .Select(x => new FirBandFile
                        {
                            Band = x.Band,
                            Freq = x.Freq,
                            Gain = x.Gain,
                            QValue = x.QValue,
                            PhaseShift = x.PhaseShift
                        })
                        .ToList()
                };

                var jsonText = JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(dlg.FileName, jsonText, Encoding.UTF8);
                MessageBox.Show("Export FIR parameter completed.", "FIR Export", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "FIR Export", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// The new band is numbered one past the current count, so with four bands it becomes band
        /// 5. It starts at 1000 Hz, 0 gain, Q 1 and no phase shift.
        /// </summary>
        private void AddBand()
        {
            int bandNo = FIRbandList.Count + 1;
            FIRbandList.Add(new EQbandParam
            {
                Band = bandNo,
                Freq = 1000,
                Gain = 0,
                QValue = 1,
                PhaseShift = 0
            });
        }

        private void CalcFIR()
        {
            // SelectionChanged on the combo boxes fires while InitializeComponent is still
            // building the window, before every named control is assigned; this guard skips those
            // early calls. Text that is not an integer in either frequency box skips the
            // calculation.
            if (txtHPFFreq is null || txtLPFFreq is null || cboHPFOrder is null || cboLPFOrder is null || cboHPF is null || cboLPF is null)
                return;
            if (!int.TryParse(txtHPFFreq.Text, out var hpfFreq) || !int.TryParse(txtLPFFreq.Text, out var lpfFreq))
                return;

            // Taking a copy gives the engine a list that later changes to the bound collection do
            // not affect.
            var bands = FIRbandList.ToList();

            // Each slope is the number shown as the selected combo item's text, or 6 when nothing
            // is selected. The filter type is the selected index cast to FilterType.
            var filterSettings = new FilterSettings
            {
                HpfFreq = hpfFreq,
                HpfSlope = int.Parse((cboHPFOrder.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "6"),
                HpfType = (FilterType)cboHPF.SelectedIndex,
                LpfFreq = lpfFreq,
                LpfSlope = int.Parse((cboLPFOrder.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "6"),
                LpfType = (FilterType)cboLPF.SelectedIndex
            };

            // The result goes only to ctrFIR; this method does not assign fir_coefs.
            var fir = FirFilterEngine.GenerateFullFirFilter(FIRtabs, sampleRate, bands, filterSettings);
            ctrFIR.SetFirData(fir);
        }

        /// <summary>
        /// Compares each item's text with the value's decimal text and selects the first match; if
        /// none matches, the selection stays as it was.
        /// </summary>
        private static void SelectComboBoxItemByContent(ComboBox comboBox, int value)
        {
            foreach (ComboBoxItem item in comboBox.Items)
            {
                if (item.Content?.ToString() == value.ToString())
                {
                    comboBox.SelectedItem = item;
                    return;
                }
            }
        }
    }
}
