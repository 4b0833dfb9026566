/*
 * Shows one device's tone equalizer in its own window, sending each edited band to the device and
 * applying the device's replies back to the ctrEQpanel control. Construction builds the control
 * from the header, sends an initial bypass command and calls LoadScene when the device's SceneLoad
 * response is 0. Replies arrive either through eqRES, which refreshes one band, or through
 * ResponseUpdateEQ, which schedules a full refresh after the FloodTime interval.
 */
using SyvoRio.lib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.WindowsUI
{
	/// <summary>
	/// Interaction logic for frmPanelEQ.xaml
	/// </summary>
	public partial class frmPanelEQ : Window
	{
		SyvoRio.lib.kStruct.tag_module_header modData;
		/// <summary>
		/// One-shot timer, started by ResponseUpdateEQ and stopped by its own tick, so several
		/// responses arriving within one interval lead to a single full refresh.
		/// </summary>
		DispatcherTimer ResTimmer = new DispatcherTimer();

		/// <summary>
		/// Input EQ band count of the device model (Input_EQH), subtracted from reply band numbers
		/// to get the panel's band index.
		/// </summary>
		int eqhNum;

		public frmPanelEQ()
		{
			this.InitializeComponent();
		}
		public frmPanelEQ(SyvoRio.lib.kStruct.tag_module_header hdr)
		{
			this.modData = hdr;

			this.InitializeComponent();

			// The stored header is set to the panel (tone) side before the EQ control is built from
			// it; SEND_EQ and the replies use the same side.
			this.modData.IOside = SyvoRio.lib.kStruct.IOside.EQ_TONE;
			ResTimmer.Tick += ResUpdate;

			this.ResTimmer.Interval = SyvoRio.lib.ConfigService.FloodTime; //object EQ all channel display update
			this.ctrEQpanel.EvnChangeEQvalue += EvnChangeEQvalue;
			this.ctrEQpanel.CreateEQ(this.modData);
			this.ctrEQpanel.UpdateEQ();
			this.ctrEQpanel.CheckPanelEQ();
			// Sent once, after the control is built, as band 0 with BYPASS.
			SyvoRio.lib.ManageDSP.SEND_EQ(this.modData, 0, SyvoRio.lib.kStruct.EQ_CMD.BYPASS);
			this.eqhNum = SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH;

			if (SyvoRio.lib.DSPdata.DeviceAr[modData.DeviceID].Response.SceneLoad == 0)
				SyvoRio.lib.ConnDSP.LoadScene(modData.DeviceID);
		}
		private void EvnChangeEQvalue(int evnBand, SyvoRio.lib.kStruct.EQ_CMD paraChange)
		{
			SyvoRio.lib.ManageDSP.SEND_EQ(this.modData, evnBand, paraChange);
		}
		private void FormHeader_evnExit()
		{
			this.Close();
		}
		/// <summary>
		/// Replies for other devices are ignored. Example: with eqhNum 10, reply band 12 updates
		/// panel band 2. Dispatcher.Invoke runs the update on the window's thread and blocks the
		/// caller until it finishes.
		/// </summary>
		public void eqRES(int devID, IOside side, DataStruct.PeqCmd eqCMD, byte band)
		{
			if (devID != modData.DeviceID) return;
			int ban = band - this.eqhNum;
			this.Dispatcher.Invoke(new Action(() => { this.ctrEQpanel.UpdateEQ(ban); }));
		}
		private void ResUpdate(object sender, EventArgs e)
		{
			this.ResTimmer.Stop();
			this.ctrEQpanel.UpdateEQ();
		}
		public void ResponseUpdateEQ()
		{
			// Started through the dispatcher because the timer belongs to the window's thread.
			this.Dispatcher.Invoke(new Action(() => { this.ResTimmer.Start(); }));
		}
		public void UpdateEQ()
		{
			this.ctrEQpanel.UpdateEQ();
		}
		public void UpdateEQ(byte band)
		{
			this.ctrEQpanel.UpdateEQ(band);
		}


		#region MOUSE/KEYBOARD

		private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				this.DragMove();
			}
		}

		#endregion
	}
}
