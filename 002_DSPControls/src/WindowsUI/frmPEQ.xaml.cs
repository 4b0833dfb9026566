/*
 * Hosts the ctrPEQ equalizer control in its own window for one channel's module header and passes
 * the control's value, crossover, tool and redraw events on to subscribers of this window's own
 * events. CreateEQ(hdr, typeFilter, isXover) configures and builds the control, hooks its events,
 * and sets the title and header styling. The UpdateEQ calls push refreshes back into the control.
 * EQbandData mirrors the control's band data as bands are redrawn, so outside code can read it
 * without reaching into the control.
 */
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DSP.Controls.WindowsUI
{
	/// <summary>
	/// Interaction logic for frmPEQ.xaml
	/// </summary>
	public partial class frmPEQ : Window
	{
		public delegate void EQbandChange(int evnBand, SyvoRio.lib.kStruct.EQ_CMD paraChange);
		public event EQbandChange EvnChangeEQvalue;
		public event EQbandChange evnChangeXoverValue;
		public delegate void EQbandRedraw(int band);
		public event EQbandRedraw EvnRedrawEQband;

		/// <summary>
		/// Fixed at 10 entries; the copy in ctrPeq_EvnRedrawEQband indexes it up to
		/// ctrPEQ.BandNumber, which therefore has to be at most 10.
		/// </summary>
		public EQbandParam[] EQbandData = new EQbandParam[10];

		public event SyvoRio.lib.ToolsCommand evnTools;
		/// <summary>
		/// Header of the module this window edits; outgoing tool events carry this copy rather than
		/// the header the control passes.
		/// </summary>
		SyvoRio.lib.kStruct.tag_module_header moddata;

		public frmPEQ()
		{
			this.InitializeComponent();
		}
		/// <summary>
		/// Only the header and its border tag are set here; the EQ control is not built until
		/// CreateEQ(hdr, typeFilter, isXover) is called.
		/// </summary>
		public frmPEQ(SyvoRio.lib.kStruct.tag_module_header hdr)
		{
			this.InitializeComponent();
			this.moddata = hdr;
			this.UpdateHeader();
		}
		public void CreateEQ(SyvoRio.lib.kStruct.tag_module_header hdr)
		{
		}

		/// <summary>
		/// A negative band means all bands: every entry below BandNumber is copied. A band at or
		/// above BandNumber is not copied but is still forwarded to subscribers.
		/// </summary>
		private void ctrPeq_EvnRedrawEQband(int band)
		{
			if (band < 0)
			{
				for (int i = 0; i < ctrPEQ.BandNumber; i++)
					EQbandData[i] = ctrPEQ.EQbandData[i];
			}
			else if (band < ctrPEQ.BandNumber)
				EQbandData[band] = ctrPEQ.EQbandData[band];

			EvnRedrawEQband?.Invoke(band);
		}

		public void CreateEQ(SyvoRio.lib.kStruct.tag_module_header hdr, bool typeFilter, bool isXover)
		{
			this.moddata = hdr;

			// Filter options are set before the control's CreateEQ so they apply when it builds;
			// HPF and LPF both follow the single isXover flag.
			this.ctrPEQ.HPF = isXover;
			this.ctrPEQ.LPF = isXover;
			this.ctrPEQ.TypeFilter = typeFilter;
			this.ctrPEQ.CreateEQ(this.moddata);
			this.ctrPEQ.SelfSendEQdata = true;
			// Handlers are added on each call, so calling CreateEQ twice on one window delivers
			// each control event twice.
			this.ctrPEQ.evnChangeXoverValue += CtrPEQ_evnChangeXoverValue;
			this.ctrPEQ.EvnChangeEQvalue += CtrPEQ_EvnChangeEQvalue;
			this.ctrPEQ.EvnRedrawEQband += ctrPeq_EvnRedrawEQband;
			this.ctrPEQ.evnTools += ctrEQ_evnTools;
			this.ctrPEQ.UpdateEQ();


			// Port sides are titled by channel pair: chindex 5 gives chn 2 and the label CH 3.
			int chn = this.moddata.chindex / 2;
			string chName = "";
			// Linked channels are listed after this one, each shown 1-based: chindex 2 with chLink
			// {3, 4} gives "3 - 4 - 5".
			if (this.ctrPEQ.chLink.Length != 0)
			{
				chName = (this.moddata.chindex + 1).ToString();
				for (int i = 0; i < this.ctrPEQ.chLink.Length; i++)
				{
					chName += " - ";
					chName += (this.ctrPEQ.chLink[i] + 1).ToString();
				}
			}
			else
				chName = (this.moddata.chindex + 1).ToString();

			this.Title = "PEQ CH " + chName;

			if (hdr.IOside == IOside.INPUT)
			{
				this.txtCH.Text = "INPUT PEQ CH " + chName;
				this.borHeader.Tag = "input";
			}
			else if (hdr.IOside == IOside.OUTPUT)
			{
				this.txtCH.Text = "OUTPUT PEQ CH " + chName;
				this.borHeader.Tag = "output";
			}
			else if (hdr.IOside == IOside.PINPUT)
			{
				// Port headers replace the linked-channel title with the pair number computed
				// above.
				this.txtCH.Text = "PORT INPUT PEQ CH " + (chn + 1).ToString(); ;
				this.Title = "PEQ CH " + (chn + 1).ToString();
				this.borHeader.Tag = "insert";
			}
			else if (hdr.IOside == IOside.POUTPUT)
			{
				this.txtCH.Text = "PORT OUTPUT PEQ CH " + (chn + 1).ToString(); ;
				this.Title = "PEQ CH " + (chn + 1).ToString();
				this.borHeader.Tag = "insert";
			}
		}
		/// <summary>
		/// Picks the header border's Tag from the stored side; CreateEQ applies the same mapping
		/// for the header it is given.
		/// </summary>
		private void UpdateHeader()
		{
			if (this.moddata.IOside == IOside.INPUT)
			{
				this.borHeader.Tag = "input";
			}
			else if (this.moddata.IOside == IOside.OUTPUT)
			{
				this.borHeader.Tag = "output";

			}
			else if (this.moddata.IOside == IOside.PINPUT)
			{
				this.borHeader.Tag = "insert";
			}
			else if (this.moddata.IOside == IOside.POUTPUT)
			{
				this.borHeader.Tag = "insert";
			}
		}



		public void UpdateEQ()
		{
			this.ctrPEQ.UpdateEQ();
		}
		/// <summary>
		/// The crossover low-pass and high-pass toggles refresh only indices 8 and 9 of the
		/// control, bypass refreshes just the bypass state, and any other command redraws the whole
		/// EQ.
		/// </summary>
		public void UpdateEQ(EQ_CMD cmd)
		{
			if (cmd == EQ_CMD.XOVERLP_ON_OFF)
			{
				this.ctrPEQ.UpdateEQ(8);
				return;
			}
			if (cmd == EQ_CMD.XOVERHP_ON_OFF)
			{
				this.ctrPEQ.UpdateEQ(9);
				return;
			}
			if (cmd == EQ_CMD.BYPASS)
			{
				this.ctrPEQ.UpdateBypass();
				return;
			}
			this.ctrPEQ.UpdateEQ();
		}
		#region EVENTS
		private void CtrPEQ_EvnChangeEQvalue(int evnBand, SyvoRio.lib.kStruct.EQ_CMD paraChange)
		{
			if (this.EvnChangeEQvalue != null)
				this.EvnChangeEQvalue(evnBand, paraChange);
		}
		private void CtrPEQ_evnChangeXoverValue(int evnBand, SyvoRio.lib.kStruct.EQ_CMD paraChange)
		{
			if (this.evnChangeXoverValue != null)
				this.evnChangeXoverValue(evnBand, paraChange);
		}
		/// <summary>
		/// Forwards the window's stored header in place of the hdr the control supplied.
		/// </summary>
		private void ctrEQ_evnTools(SyvoRio.lib.kStruct.tag_module_header hdr, SyvoRio.lib.kStruct.MODULE_TYPE mod, SyvoRio.lib.kCOMMAND cmd)
		{
			if (this.evnTools != null)
				this.evnTools(this.moddata, mod, cmd);
		}
		private void FormHeader_evnExit()
		{
			this.Close();
		}
		private void FormHeader_evnMinisize()
		{
			this.WindowState = WindowState.Minimized;
		}
		/// <summary>
		/// A left-button press on the grid starts dragging the window.
		/// </summary>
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
