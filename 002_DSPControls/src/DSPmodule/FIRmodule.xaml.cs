/*
 * Shows and edits the output FIR coefficients of one DSP channel. A header given to the
 * constructor or to CreateFIR picks the device or group. UpdateData then copies that channel's
 * stored coefficients into the FIRdata working array and redraws the spectrum. FIRdata can then be
 * replaced from a text file, from the generator dialog or through SetFirData. SendtoDSP_Click
 * writes it back into the shared device or group stores, copies it to linked channels and asks the
 * devices to send it. Bypass is only read here, to set the ON button's look, and FIRloaded keeps
 * send and save idle until coefficients are in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using SyvoRio.lib;
using DSP.Controls.EQfft;
using DSP.Controls.WindowsUI;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// Interaction logic for FIRmodule.xaml
    /// </summary>
    public partial class FIRmodule : UserControl
    {
        /// <summary>
        /// Raised at the end of a send with chLink and the FIR module type.
        /// </summary>
        public delegate void ctrDataChange(int[] link, kStruct.MODULE_TYPE modType);
        public event ctrDataChange evnDataChange;
        /// <summary>
        /// Raised by the ON button with no arguments; this control never changes the bypass flag
        /// itself and only reflects it in UpdateBypass.
        /// </summary>
        public delegate void cmdBypassChange();
        public event cmdBypassChange evnBypassChange;
        /// <summary>
        /// Raised at the start of a send with the module header, the FIR type and the Upload
        /// command, before any coefficient is written.
        /// </summary>
        public event ToolsCommand evnTools;

        /// <summary>
        /// Header of the channel shown: GroupID above zero selects the group stores, otherwise
        /// DeviceID does, and chindex and IOside pick the channel.
        /// </summary>
        private kStruct.tag_module_header moddata;
        /// <summary>
        /// Channel indexes linked to this one; a send writes the same coefficients into each of
        /// them too.
        /// </summary>
        public int[] chLink;

        /// <summary>
        /// Builds the spectrum drawn in EQfft from FIRdata.
        /// </summary>
        private EQfftGenerator fftGen;
        private kStruct.Device_Model devModel;
        /// <summary>
        /// Tap count the device accepts, from the model's Output_FIR; every send writes exactly
        /// this many coefficients, and loaded files with more values are refused.
        /// </summary>
        private int FIRtabs;
        private int sampleRate = 48000;
        private int bitRate = 24;
        /// <summary>
        /// Number of non-zero coefficients counted by UpdateData, shown in the TABs text.
        /// </summary>
        private int CurrentTabs;
        /// <summary>
        /// Set once FIRdata holds coefficients from the device, a file, the generator or
        /// SetFirData; send and save return at once until then.
        /// </summary>
        private bool FIRloaded;

        /// <summary>
        /// One generator dialog per panel; its evnFIRdata result reaches FIRgenRES once one of the
        /// setup methods has subscribed.
        /// </summary>
        private frmFIRgen firGen = new();

        /// <summary>
        /// Working coefficients shown in the graph and written by a send; its length can differ
        /// from FIRtabs.
        /// </summary>
        private double[] FIRdata = new double[0];

        private static double[] Sampleimpulse = new double[]
        { 0, 0, 7.37064204889291E-9, 2.78278220096701E-8, 5.88313142443749E-8, 9.77638571903244E-8, 1.41931747828741E-7,
         1.88565490855486E-7, 2.34820502725227E-7,
         2.77777870708495E-7, 3.14445167068693E-7, 3.41757318433403E-7, 3.56577530401245E-7, 3.55698267392207E-7,
         3.35842287715432E-7, 2.93663733794604E-7,
         2.25749277456595E-7, 1.28619320154587E-7, -1.27075203827243E-9, -1.67529258863274E-7, -3.73826861972735E-7,
         -6.23895146958472E-7, -9.21525151617232E-7,
         -1.27056584079412E-6, -1.6749225281809E-6, -2.13855524548225E-6, -2.66547705939854E-6, -3.25975233691107E-6,
         -3.92549495939048E-6, -4.66686648608628E-6,
         -5.48807426759097E-6, -6.39336950990955E-6, -7.38704528979961E-6, -8.473434522085E-6, -9.65690787968039E-6,
         -1.09418716671019E-5, -1.23327656482718E-5,
         -1.38340608294653E-5, -1.5450257198276E-5, -1.71858814195203E-5, -1.90454844890271E-5, -2.10336393463008E-5,
         -2.31549384470761E-5, -2.54139912968187E-5,
         -2.78154219462573E-5, -3.03638664500705E-5, -3.30639702898789E-5, -3.59203857627311E-5, -3.89377693362995E-5,
         -4.21207789720364E-5, -4.54740714175731E-5,
         -4.90022994696685E-5, -5.2710109209056E-5, -5.66021372085528E-5, -6.06830077158359E-5, -6.49573298123127E-5,
         -6.94296945495413E-5, -7.41046720646846E-5,
         -7.89868086765086E-5, -8.40806239634587E-5, -8.93906078253759E-5, -9.49212175304383E-5, -0.000100676874748934,
         -0.000106661962575496, -0.000112880822541462,
         -0.000119337751619012, -0.000126036999218801, -0.000132982764182789, -0.000140179191773999,
         -0.000147630370664957, -0.000155340329926578,
         -0.000163313036019286, -0.000171552389788159, -0.000180062223463904, -0.000188846297671499,
         -0.000197908298448333, -0.000207251834273679,
         -0.000216880433111374, -0.000226797539467549, -0.000237006511465302, -0.000247510617938175,
         -0.000258313035544326, -0.000269416845903287,
         -0.000280825032757186, -0.000292540479158343, -0.000304565964685112, -0.000316904162687883,
         -0.00032955763756712, -0.000342528842085329,
         -0.000355820114714835, -0.000369433677023262, -0.000383371631098563, -0.00039763595701549, -0.000412228510345341,
         -0.000427151019710841, -0.000442405084387987,
         -0.000457992171956679, -0.000473913616001939, -0.000490170613867521, -0.000506764224463678,
         -0.000523695366130851, -0.000540964814561018, -0.000558573200778419, -0.000576521009181348, -0.000594808575646713,
         -0.00061343608569898, -0.000632403572745153,
         -0.00065171091637738, -0.000671357840744751, -0.000691343912995841, -0.000711668541793506,
         -0.000732330975903414, -0.000753330302857753, -0.000774665447695546,
         -0.000796335171780934, -0.000818338071700793, -0.000840672578242968, -0.000863336955456412,
         -0.000886329299794449, -0.000909647539342345, -0.00093328943313035, -0.000957252570533297, -0.00098153437075783,
         -0.00100613208241826, -0.00103104278320204, -0.00105626337962577,
         -0.00108179060688258, -0.0011076210287818, -0.00113375103778156, -0.00116017685511516, -0.00118689453101184,
         -0.00121389994501257,
         -0.00124118880638142, -0.001268756654613, -0.00129659886003655, -0.00132471062451688, -0.00135308698225269,
         -0.00138172280067244, -0.0014106127814281, -0.00143975146148683,
         -0.0014691332143208, -0.00149875225119521, -0.0015286026225544, -0.00155867821950609, -0.00158897277540357,
         -0.00161947986752567, -0.00165019291885427, -0.00168110519994891, -0.00171220983091842, -0.00174349978348872,
         -0.00177496788316671, -0.00180660681149931,
         -0.00183840910842732, -0.00187036717473319, -0.00190247327458207, -0.00193471953815531, -0.00196709796437543,
         -0.00199960042372173, -0.00203221866113546, -0.00206494429901346,
         -0.00209776884028926, -0.00213068367160023, -0.0021636800665397, -0.00219674918899265, -0.00222988209655351,
         -0.00226306974402483, -0.00229630298699502,
         -0.00232957258549386, -0.00236286920772396, -0.00239618343386658, -0.00242950575995997, -0.00246282660184856,
         -0.00249613629920094, -0.0025294251195949, -0.00256268326266743,
         -0.00259590086432763, -0.00262906800103053, -0.00266217469410966, -0.00269521091416602,
         -0.00272816658551146, -0.00276103159066398, -0.0027937957748926, -0.00282644895080957,
         -0.00285898090300728, -0.00289138139273752, -0.00292364016263045, -0.00295574694145087,
         -0.00298769144888892, -0.00301946340038278, -0.00305105251197059, -0.00308244850516884, -0.0031136411118744,
         -0.0031446200792876, -0.00317537517485326, -0.00320589619121695, -0.00323617295119359, -0.0032661953127454,
         -0.00329595317396627, -0.0033254364780696, -0.00335463521837659, -0.00338353944330194, -0.00341213926133401,
         -0.00344042484600625, -0.00346838644085695,
         -0.00349601436437424, -0.00352329901492305, -0.00355023087565121, -0.00357680051937145, -0.00360299861341604,
         -0.00362881592446131, -0.00365424332331856,
         -0.00367927178968851, -0.00370389241687605, -0.00372809641646226, -0.00375187512293056, -0.00377521999824387,
         -0.00379812263636983, -0.00382057476775093, -0.00384256826371652, -0.0038640951408337, -0.00388514756519409,
         -0.00390571785663351, -0.0039257984928816,
         -0.00394538211363853, -0.00396446152457577, -0.00398302970125823, -0.00400107979298487,
         -0.00401860512654496, -0.00403559920988736, -0.00405205573569999, -0.00406796858489696, -0.00408333183001062,
         -0.00409813973848611, -0.00411238677587584,
         -0.00412606760893134, -0.0041391771085903, -0.00415171035285626, -0.00416366262956882, -0.00417502943906198,
         -0.00418580649670867, -0.00419598973534913,
         -0.00420557530760141, -0.00421455958805174, -0.00422293917532316, -0.00423071089402038,
         -0.00423787179654927, -0.00424441916480939, -0.00425035051175779, -0.00425566358284278, -0.00426035635730617,
         -0.00426442704935269, -0.00426787410918536, -0.0042706962239057, -0.0042728923182776, -0.00427446155535403,
         -0.00427540333696574, 0.995724282695929, -0.00427540333696574, -0.00427446155535403, -0.0042728923182776,
         -0.0042706962239057, -0.00426787410918536, -0.00426442704935269, -0.00426035635730617, -0.00425566358284278, -0.00425035051175779, -0.00424441916480939,
         -0.00423787179654927, -0.00423071089402038,
         -0.00422293917532316, -0.00421455958805174, -0.00420557530760141, -0.00419598973534913, -0.00418580649670867,
         -0.00417502943906198, -0.00416366262956882, -0.00415171035285626, -0.0041391771085903, -0.00412606760893134, -0.00411238677587584, -0.00409813973848611, -0.00408333183001062, -0.00406796858489696,
         -0.00405205573569999, -0.00403559920988736, -0.00401860512654496, -0.00400107979298487, -0.00398302970125823, -0.00396446152457577, -0.00394538211363853, -0.0039257984928816, -0.00390571785663351,
         -0.00388514756519409, -0.0038640951408337, -0.00384256826371652, -0.00382057476775093, -0.00379812263636983, -0.00377521999824387, -0.00375187512293056, -0.00372809641646226, -0.00370389241687605,
         -0.00367927178968851, -0.00365424332331856, -0.00362881592446131, -0.00360299861341604, -0.00357680051937145, -0.00355023087565121, -0.00352329901492305, -0.00349601436437424, -0.00346838644085696,
         -0.00344042484600625, -0.00341213926133401, -0.00338353944330194, -0.00335463521837659, -0.0033254364780696, -0.00329595317396627, -0.0032661953127454, -0.00323617295119359, -0.00320589619121695,
         -0.00317537517485326, -0.0031446200792876, -0.0031136411118744, -0.00308244850516884, -0.00305105251197059, -0.00301946340038278, -0.00298769144888892, -0.00295574694145087, -0.00292364016263045,
         -0.00289138139273752, -0.00285898090300729, -0.00282644895080957, -0.0027937957748926, -0.00276103159066398, -0.00272816658551146, -0.00269521091416602, -0.00266217469410966, -0.00262906800103053,
         -0.00259590086432763, -0.00256268326266743, -0.0025294251195949, -0.00249613629920094, -0.00246282660184856, -0.00242950575995997, -0.00239618343386658, -0.00236286920772396, -0.00232957258549386,
         -0.00229630298699502, -0.00226306974402483, -0.00222988209655351, -0.00219674918899265, -0.0021636800665397, -0.00213068367160023, -0.00209776884028926, -0.00206494429901346, -0.00203221866113546,
         -0.00199960042372174, -0.00196709796437543, -0.00193471953815531, -0.00190247327458207, -0.00187036717473319, -0.00183840910842732, -0.00180660681149931, -0.00177496788316671, -0.00174349978348872,
         -0.00171220983091842, -0.00168110519994891, -0.00165019291885426, -0.00161947986752567, -0.00158897277540357, -0.00155867821950609, -0.0015286026225544, -0.00149875225119521, -0.0014691332143208,
         -0.00143975146148683, -0.0014106127814281, -0.00138172280067244, -0.00135308698225269, -0.00132471062451688, -0.00129659886003655, -0.001268756654613, -0.00124118880638142, -0.00121389994501257,
         -0.00118689453101184, -0.00116017685511516, -0.00113375103778156, -0.0011076210287818, -0.00108179060688258, -0.00105626337962577, -0.00103104278320204, -0.00100613208241826, -0.000981534370757829,
         -0.000957252570533298, -0.000933289433130349, -0.000909647539342345, -0.00088632929979445, -0.000863336955456413, -0.000840672578242968, -0.000818338071700792, -0.000796335171780934, -0.000774665447695546,
         -0.000753330302857754, -0.000732330975903414, -0.000711668541793507, -0.000691343912995841, -0.000671357840744752, -0.00065171091637738, -0.000632403572745154, -0.00061343608569898, -0.000594808575646713,
         -0.000576521009181348, -0.000558573200778419, -0.000540964814561019, -0.000523695366130851, -0.000506764224463678, -0.000490170613867522, -0.00047391361600194, -0.000457992171956679, -0.000442405084387987,
         -0.000427151019710841, -0.000412228510345341, -0.000397635957015491, -0.000383371631098563, -0.000369433677023263, -0.000355820114714835, -0.00034252884208533, -0.00032955763756712, -0.000316904162687883,
         -0.000304565964685112, -0.000292540479158343, -0.000280825032757186, -0.000269416845903287, -0.000258313035544326, -0.000247510617938175, -0.000237006511465302, -0.000226797539467549, -0.000216880433111374,
         -0.000207251834273679, -0.000197908298448333, -0.000188846297671499, -0.000180062223463903, -0.000171552389788159, -0.000163313036019286, -0.000155340329926578, -0.000147630370664957, -0.000140179191773999,
         -0.000132982764182789, -0.000126036999218801, -0.000119337751619011, -0.000112880822541462, -0.000106661962575496, -0.000100676874748933, -9.49212175304383E-5, -8.93906078253759E-5, -8.40806239634587E-5,
         -7.89868086765086E-5, -7.41046720646846E-5, -6.94296945495413E-5, -6.49573298123127E-5, -6.0683007715836E-5, -5.6602137208553E-5, -5.2710109209056E-5, -4.90022994696685E-5, -4.54740714175731E-5,
         -4.21207789720365E-5, -3.89377693362996E-5, -3.59203857627312E-5, -3.30639702898789E-5, -3.03638664500705E-5, -2.78154219462573E-5, -2.54139912968187E-5, -2.31549384470762E-5, -2.10336393463008E-5,
         -1.90454844890271E-5, -1.71858814195204E-5, -1.5450257198276E-5, -1.38340608294653E-5, -1.23327656482718E-5, -1.09418716671019E-5, -9.65690787968039E-6, -8.47343452208504E-6, -7.38704528979962E-6,
         -6.39336950990958E-6, -5.48807426759097E-6, -4.66686648608628E-6, -3.92549495939049E-6, -3.25975233691107E-6, -2.66547705939854E-6, -2.13855524548225E-6, -1.6749225281809E-6, -1.27056584079412E-6,
         -9.21525151617235E-7, -6.23895146958474E-7, -3.73826861972733E-7, -1.67529258863275E-7, -1.27075203827243E-9, 1.28619320154588E-7, 2.25749277456595E-7, 2.93663733794606E-7, 3.35842287715432E-7,
         3.55698267392211E-7, 3.56577530401245E-7, 3.41757318433408E-7,
         3.14445167068693E-7, 2.77777870708495E-7, 2.34820502725227E-7, 1.88565490855486E-7, 1.41931747828741E-7,
         9.77638571903244E-8, 5.88313142443749E-8, 2.78278220096701E-8, 7.37064204890369E-9, 0
        };


        public FIRmodule()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Device-backed setup. The channel link and model come from the header, and the model's
        /// sample rate in kHz is scaled to Hz, so 48 gives 48000 and a graph limit of 24000.
        /// FIRtabs must be set before UpdateData, which trims the stored coefficients to that
        /// count.
        /// </summary>
        public FIRmodule(kStruct.tag_module_header hdr)
        {
            InitializeComponent();
            moddata = hdr;
            chLink = ManageDSP.GetChannelLink(moddata);
            devModel = DSPdata.GETmodelData(moddata);
            fftGen = new EQfftGenerator(1);
            FIRtabs = devModel.Output_FIR;
            sampleRate = devModel.SampleRate * 1000;
            txtSample.Text = devModel.SampleRate.ToString() + "k";
            txtTab.Text = FIRtabs.ToString();
            UpdateData();
            borFileDetail.Visibility = Visibility.Hidden;

            firGen.evnFIRdata += FIRgenRES;
            ShowRephase();
        }

        /// <summary>
        /// Same setup as the header constructor, for an instance made with the parameterless
        /// constructor, and it also turns phase drawing on in EQfft.
        /// </summary>
        public void CreateFIR(kStruct.tag_module_header hdr)
        {
            moddata = hdr;
            chLink = ManageDSP.GetChannelLink(moddata);
            devModel = DSPdata.GETmodelData(moddata);
            fftGen = new EQfftGenerator(1);
            EQfft.isPhase = true;
            FIRtabs = devModel.Output_FIR;
            sampleRate = devModel.SampleRate * 1000;
            txtSample.Text = devModel.SampleRate.ToString() + "k";
            txtTab.Text = FIRtabs.ToString();
            UpdateData();
            borFileDetail.Visibility = Visibility.Hidden;

            firGen.evnFIRdata += FIRgenRES;
            ShowRephase();
        }

        /// <summary>
        /// Setup for a panel with no device behind it (parameterless constructor): 48 kHz, 1024
        /// taps, no stored data, and no Send or ON button since there is nothing to send to.
        /// isPhase turns on phase drawing in EQfft.
        /// </summary>
        public void CreateBlankFIR(bool isPhase)
        {
            fftGen = new EQfftGenerator(1);
            EQfft.isPhase = isPhase;
            FIRtabs = 1024;
            sampleRate = 48000;
            txtSample.Text = "48k";
            txtTab.Text = FIRtabs.ToString();
            // All-zero taps of the fixed 1024 length give the graph something to draw; FIRloaded
            // stays false until real data arrives.
            FIRdata = new double[FIRtabs];
            DrawFIR();
            borFileDetail.Visibility = Visibility.Hidden;
            cmdSendFIR.Visibility = Visibility.Collapsed;
            cmdON.Visibility = Visibility.Collapsed;

            firGen.evnFIRdata += FIRgenRES;
            ShowRephase();
        }

        /// <summary>
        /// The rephase button is shown only if the file named by kStruct.fileRephase exists when
        /// the panel is set up; it is not checked again later.
        /// </summary>
        private void ShowRephase()
        {
            if (File.Exists(kStruct.fileRephase))
            {
                cmdRephase.Visibility = Visibility.Visible;
            }
            else
            {
                cmdRephase.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Copies the channel's stored output coefficients into FIRdata and counts the non-zero
        /// ones into CurrentTabs. It then redraws, refreshes the ON button and rewrites the TABs
        /// and delay text. The group store is used when GroupID is above zero.
        /// </summary>
        public void UpdateData()
        {          
            float[] fir = new float[0];
            if (moddata.GroupID > 0)
            {
                fir = ManageGroup.arrFIRgroupData[moddata.GroupID].OutputFIRdata[moddata.chindex].fir_coefs;
            }
            else
            {
                fir = DSPdata.arrFIRdata[moddata.DeviceID].OutputFIRdata[moddata.chindex].fir_coefs;
            }
            // With FIRtabs 1024, a stored array of 2048 has only its first 1024 values copied,
            // into a fresh array; a stored array of 512 takes the else branch.
            int firTabs = fir.Length;
            CurrentTabs = 0;
            if (firTabs >= FIRtabs)
            {
                FIRdata = new double[FIRtabs];
                for (int i = 0; i < FIRtabs; i++)
                {
                    FIRdata[i] = fir[i];
                    // Only non-zero values count, so zero padding and zero taps inside the
                    // response are both left out of CurrentTabs.
                    if (fir[i] != 0) CurrentTabs++;
                }
            }
            else
            {
                // When the stored array is shorter than FIRtabs, FIRdata is replaced only if it is
                // too small to hold it; otherwise the existing array is reused and its first
                // firTabs entries are overwritten.
                if (FIRdata.Length < firTabs)
                {
                    FIRdata = new double[firTabs];
                }
                for (int i = 0; i < firTabs; i++)
                {
                    FIRdata[i] = fir[i];
                    if (fir[i] != 0) CurrentTabs++;
                }
            }

            // Device data counts as loaded, so a send is allowed before any file is opened.
            FIRloaded = true;
            DrawFIR();            
            UpdateBypass();
            UpdateInternalTab();
        }

        /// <summary>
        /// Bypass flag for this channel. In a group it is read from the group FIR store, by IOside;
        /// otherwise it comes from the device's output channel data as FirBypass.
        /// </summary>
        private byte FIRbypass
        {
            get
            {
                if (moddata.GroupID > 0)
                {
                    if (moddata.IOside == IOside.Input)
                    {
                        return (byte)ManageGroup.arrFIRgroupData[moddata.GroupID].InputFIRdata[moddata.chindex].bypass;
                    }
                    else
                    {
                        return (byte)ManageGroup.arrFIRgroupData[moddata.GroupID].OutputFIRdata[moddata.chindex].bypass;
                    }
                }
                else
                {
                    if (moddata.GroupID > 0)
                    {
                        return ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[moddata.chindex].FirBypass;
                    }
                    else
                    {
                        return DSPdata.arrDevice[moddata.DeviceID].OutputData[moddata.chindex].FirBypass;
                    }

                }
            }
        }

        public void UpdateBypass()
        {
            // The Tag strings pick the button's look: an enabled bypass shows the off image.
            if ((FIRbypass) == (byte)KonstantaHelper.Bypass.enable)
            {
                cmdON.Tag = "eq_off_small";
            }
            else
            {
                cmdON.Tag = "eq_on_small";
            }
        }

        /// <summary>
        /// Draws the response of FIRdata from 0 Hz up to half the sample rate, for example 0 to
        /// 24000 at 48000.
        /// </summary>
        private void DrawFIR()
        {
            fftGen.setFFTAdapter(EQfft, FIRdata, 0, sampleRate / 2);
            EQfft.Redraw();
        }

        /// <summary>
        /// Reads the stored coefficients again rather than FIRdata, so the TABs and delay text
        /// describe what the store holds; CurrentTabs comes from the last UpdateData.
        /// </summary>
        private void UpdateInternalTab()
        {
            float[] fir = new float[0];
            if (moddata.GroupID > 0)
            {
                fir = ManageGroup.arrFIRgroupData[moddata.GroupID].OutputFIRdata[moddata.chindex].fir_coefs;
            }
            else
            {
                fir = DSPdata.arrFIRdata[moddata.DeviceID].OutputFIRdata[moddata.chindex].fir_coefs;
            }
            double delay = TConvert.FirDelayConverter(fir, sampleRate);
            tbxInternalTab.Text = "TABs " + CurrentTabs.ToString() + " Delay " + delay.ToString("0.000") + " ms";
        }

        /// <summary>
        /// Rewrites a chosen file in place, keeping only lines that split into three or four
        /// tab-separated fields. The first three fields are joined again by tabs, and a '*' in the
        /// second or third field becomes '0', so "100 * -3 1" with tabs becomes "100 0 -3". Lines
        /// with any other number of fields are dropped from the file.
        /// </summary>
        private void cmdConvert_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "rePhase File (*.txt;*.csv)|*.txt;*.csv";
            if (dlg.ShowDialog() == true)
            {
                string[] lines;
                try
                {
                    lines = System.IO.File.ReadAllLines(dlg.FileName, System.Text.Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                List<string> result = new List<string>();
                int i = lines.Length;
                for (int k = 0; k < i; k++)
                {
                    string[] items = lines[k].Split('\t');
                    if (items.Length == 4) //column = 4
                    {
                        string ch1 = items[0];
                        string ch2 = items[1];
                        string ch3 = items[2];
                        if (ch2 == "*") ch2 = "0";
                        if (ch3 == "*") ch3 = "0";
                        result.Add(ch1 + "\t" + ch2 + "\t" + ch3);
                    }
                    else
                        if (items.Length == 3)  //column = 3
                    {
                        string ch1 = items[0];
                        string ch2 = items[1];
                        string ch3 = items[2];
                        if (ch2 == "*") ch2 = "0";
                        if (ch3 == "*") ch3 = "0";
                        result.Add(ch1 + "\t" + ch2 + "\t" + ch3);
                    }

                }
                // Written back to the same path, replacing its contents.
                System.IO.File.WriteAllLines(dlg.FileName, result, System.Text.Encoding.UTF8);
            }

        }

        /// <summary>
        /// Parses one tap per value. A value that does not parse is shown and gives null, so the
        /// loaded taps stay as they were.
        /// </summary>
        private static double[] ParseTaps(string[] values)
        {
            double[] parsed = new double[values.Length];
            try
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Double.Parse uses the current culture, as does the ToString in
                    // SaveFile_Click; one bad value aborts the whole parse.
                    parsed[i] = Double.Parse(values[i]);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
            return parsed;
        }

        /// <summary>
        /// Loads taps from a text file, either one value per line or one line of comma-separated
        /// values. In both cases the count may not exceed FIRtabs, and shorter files keep their own
        /// length until a send pads them with zeros. On success the Send button is marked, the file
        /// details are shown and the graph is redrawn.
        /// </summary>
        private void LoadFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "rePhase File (*.txt;*.csv)|*.txt;*.csv";
            if (dlg.ShowDialog() == true)
            {
                string[] lines;
                try
                {
                    lines = System.IO.File.ReadAllLines(dlg.FileName, System.Text.Encoding.UTF8);                    
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                // Comma splitting is tried only for a file with at least one line and fewer lines
                // than FIRtabs; for any other length splitted stays empty.
                string[] splitted = new string[0];
                if (lines.Length > 0 && lines.Length < FIRtabs) {
                    splitted = lines[0].Split(',');
                }

                // A file with one value per line takes this path when it has no more than FIRtabs
                // lines, unless it is a single line holding commas. With FIRtabs 512, a 300-line
                // file is read line by line, while a single line of comma-separated values goes to
                // the next branch.
                if ((lines.Length <= FIRtabs) && (lines.Length != 1 || splitted.Length <= 1))
                {
                    
                    // An empty file takes this path as well and leaves FIRdata empty, so a later
                    // send writes FIRtabs zeros.
                    double[] parsed = ParseTaps(lines);
                    if (parsed == null)
                        return;
                    FIRdata = parsed;
                   ShowFileData(dlg.FileName, lines.Length);
                }else if(lines.Length == 1)
                {
                    // With FIRtabs 512, a line of 512 values is accepted and one of 513 is
                    // refused.
                    string[] fileFIR = lines[0].Split(',');
                    if (fileFIR.Length <= FIRtabs)
                    {
                        double[] parsed = ParseTaps(fileFIR);
                        if (parsed == null)
                            return;
                        FIRdata = parsed;
                        ShowFileData(dlg.FileName, fileFIR.Length);
                    }
                    else
                    {
                        MessageBox.Show("File length not match");
                        return;
                    }
                }
                else
                {
                    // More lines than FIRtabs, for example 600 lines against 512.
                    MessageBox.Show("File length not match");
                    return;
                }

                // Reached only after a successful parse; the early returns above leave FIRdata,
                // FIRloaded and the button as they were.
                FIRloaded = true;
                cmdSendFIR.Tag = "cmd";
                DrawFIR();
            }
        }

        /// <summary>
        /// Copies data, so later changes by the caller do not reach FIRdata, marks it for sending
        /// and lists it under the name Internal.
        /// </summary>
        public void SetFirData(double[] data)
        {
            FIRdata = new double[data.Length];
            Array.Copy(data, FIRdata, data.Length);
            FIRloaded = true;
            cmdSendFIR.Tag = "cmd";
            DrawFIR();
            ShowFileData("Internal", data.Length);
        }

        /// <summary>
        /// As SetFirData(data), but with markSend false the Send button is not marked as having
        /// unsent data.
        /// </summary>
        public void SetFirData(double[] data, bool markSend)
        {
            SetFirData(data);
            if (!markSend)
                cmdSendFIR.Tag = null;
        }

        /// <summary>
        /// Fills the file detail box. The delay here is worked out from the tap count and sample
        /// rate alone, while UpdateInternalTab passes the stored coefficients.
        /// </summary>
        private void ShowFileData(string filename, int tabs)
        {
            borFileDetail.Visibility = Visibility.Visible;
            txtFileName.Text = filename;
            txtTabNum.Text = tabs.ToString() + " Tabs";
            txtDelay.Text = TConvert.FirDelayConverter(tabs, sampleRate).ToString("0.000") + " ms";
        }

        /// <summary>
        /// Writes FIRdata into the shared coefficient stores, always FIRtabs values: indexes past
        /// FIRdata's length get 0 and values past FIRtabs are dropped. With FIRtabs 1024 and 300
        /// loaded taps, entries 300 to 1023 become 0. Every fir_coefs array written must hold at
        /// least FIRtabs entries.
        /// </summary>
        private void SendtoDSP_Click(object sender, RoutedEventArgs e)
        {
            if (!FIRloaded) return;
            // Fired before any store changes.
            if (evnTools != null) evnTools(moddata, (kStruct.MODULE_TYPE)KonstantaHelper.ModuleType.FIR, (kCOMMAND)KonstantaHelper.ToolsCommand.Upload);

            int len = FIRdata.Length;

            // Group path: the group's own store is filled first, then each member device's store,
            // and each member is asked to send.
            if (moddata.GroupID > 0)
            {
                for (int i = 0; i < FIRtabs; i++)
                {
                    if (i < len)
                    {
                        ManageGroup.arrFIRgroupData[moddata.GroupID].OutputFIRdata[moddata.chindex].fir_coefs[i] = (float)FIRdata[i];
                    }
                    else
                    {
                        ManageGroup.arrFIRgroupData[moddata.GroupID].OutputFIRdata[moddata.chindex].fir_coefs[i] = (float)0;
                    }

                    //UI channel link
                    if(chLink.Length > 0)
                    {
                        for(int ch = 0; ch < chLink.Length; ch++)
                        {
                            if (i < len)
                            {
                                ManageGroup.arrFIRgroupData[moddata.GroupID].OutputFIRdata[chLink[ch]].fir_coefs[i] = (float)FIRdata[i];
                            }
                            else
                            {
                                ManageGroup.arrFIRgroupData[moddata.GroupID].OutputFIRdata[chLink[ch]].fir_coefs[i] = (float)0;
                            }
                        }                        
                    }
                }

                // Member IDs come from DSPdata.GroupAr; every member gets the same coefficients at
                // the same channel index and on the same linked channels.
                for (int member = 0; member < DSPdata.GroupAr[moddata.GroupID].MemberCount; member++)
                {
                    int devID = DSPdata.GroupAr[moddata.GroupID].MemberID[member];
                    for (int i = 0; i < FIRtabs; i++)
                    {
                        if (i < len)
                        {
                            DSPdata.arrFIRdata[devID].OutputFIRdata[moddata.chindex].fir_coefs[i] = (float)FIRdata[i];
                        }
                        else
                        {
                            DSPdata.arrFIRdata[devID].OutputFIRdata[moddata.chindex].fir_coefs[i] = (float)0;
                        }

                        //UI channel link
                        if (chLink.Length > 0)
                        {
                            for (int ch = 0; ch < chLink.Length; ch++)
                            {
                                if (i < len)
                                {
                                    DSPdata.arrFIRdata[devID].OutputFIRdata[chLink[ch]].fir_coefs[i] = (float)FIRdata[i];
                                }
                                else
                                {
                                    DSPdata.arrFIRdata[devID].OutputFIRdata[chLink[ch]].fir_coefs[i] = (float)0;
                                }
                            }
                        }
                    }
                    // The send is requested for the module's own channel index with the output FIR
                    // data type.
                    DSPdata.DeviceAr[devID].ChannelDataSend(moddata.IOside, moddata.chindex, (DataStruct.tag_Channel_Data_type)DeviceContent.ChannelData_Type.Output_FIR);
                }
                //event OnChange
                if (evnDataChange != null) evnDataChange(chLink, (kStruct.MODULE_TYPE)KonstantaHelper.ModuleType.FIR);

                // The group path ends here, after the change event and closing the progress bar.
                kStruct.ProcBar.Finish();
                return;
            }
            else
            {
                // Single-device path: the same fill and copying to linked channels, into this
                // device's store only, followed by one send request.
                for (int i = 0; i < FIRtabs; i++)
                {
                    if (i < len)
                    {
                        DSPdata.arrFIRdata[moddata.DeviceID].OutputFIRdata[moddata.chindex].fir_coefs[i] = (float)FIRdata[i];
                    }
                    else
                    {
                        DSPdata.arrFIRdata[moddata.DeviceID].OutputFIRdata[moddata.chindex].fir_coefs[i] = (float)0;
                    }

                    //UI channel link
                    if (chLink.Length > 0)
                    {
                        for (int ch = 0; ch < chLink.Length; ch++)
                        {
                            if (i < len)
                            {
                                DSPdata.arrFIRdata[moddata.DeviceID].OutputFIRdata[chLink[ch]].fir_coefs[i] = (float)FIRdata[i];
                            }
                            else
                            {
                                DSPdata.arrFIRdata[moddata.DeviceID].OutputFIRdata[chLink[ch]].fir_coefs[i] = (float)0;
                            }
                        }
                    }
                }
                DSPdata.DeviceAr[moddata.DeviceID].ChannelDataSend(moddata.IOside, moddata.chindex, (DataStruct.tag_Channel_Data_type)DeviceContent.ChannelData_Type.Output_FIR);
            }
            //event OnChange
            if (evnDataChange != null) evnDataChange(chLink, (kStruct.MODULE_TYPE)KonstantaHelper.ModuleType.FIR);

            // The progress bar is closed only after all stores are written and sends requested;
            // the TABs and delay text is then read back from the store just written.
            kStruct.ProcBar.Finish();
            UpdateInternalTab();
        }

        /// <summary>
        /// Only raises the event; the button image changes only when UpdateBypass runs again.
        /// </summary>
        private void cmdON_Click(object sender, RoutedEventArgs e)
        {
            if(evnBypassChange != null) evnBypassChange();
        }

        /// <summary>
        /// Saves FIRdata one value per line, the format that the line-by-line path of
        /// LoadFile_Click reads back. Nothing happens before data is loaded, and write errors are
        /// shown in a message box.
        /// </summary>
        private void SaveFile_Click(object sender, RoutedEventArgs e)
        {
            if (!FIRloaded) return;
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "rePhase File (*.txt;*.csv)|*.txt;*.csv";
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    string[] lines = new string[FIRdata.Length];
                    for (int i = 0; i < FIRdata.Length; i++)
                    {
                        lines[i] = FIRdata[i].ToString();
                    }
                    File.WriteAllLines(dlg.FileName, lines, System.Text.Encoding.UTF8);
                    ShowFileData(dlg.FileName, FIRdata.Length);
                }
                catch (Exception ex) { MessageBox.Show(ex.Message); }
            }
        }

        /// <summary>
        /// Result handler for the generator dialog. It keeps the array it is given rather than a
        /// copy and, unlike SetFirData, leaves the Send button's tag as it was.
        /// </summary>
        private void FIRgenRES(double[] res)
        {
            FIRdata = res;
            ShowFileData("Internal", FIRdata.Length);
            DrawFIR();
            FIRloaded = true;
        }

        /// <summary>
        /// ShowDialog blocks until the generator closes; its result arrives through FIRgenRES.
        /// </summary>
        private void GenFIR()
        {
            firGen.ShowDialog();
        }

        private void GenFIR_Click(object sender, RoutedEventArgs e)
        {
            GenFIR();
        }

        /// <summary>
        /// Changing the window type also opens the generator dialog.
        /// </summary>
        private void cboWindowType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GenFIR();
        }

        /// <summary>
        /// Starts the rephase program file; any failure to start it is ignored.
        /// </summary>
        private void cmdRephase_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(kStruct.fileRephase);
            }
            catch (Exception){ }
        }
    }
}
