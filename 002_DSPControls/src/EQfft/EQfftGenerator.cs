using SyvoRio.lib;
using System;
using System.Threading;
using System.Windows.Threading;

namespace DSP.Controls.EQfft
{
    public class EQfftGenerator
    {
        /// <summary>
        /// Band capacity per line; doubled, it gives the 66 slots used for two lines.
        /// </summary>
        const int EQMax = 33;
        private const int MaxBandX2 = (EQMax * 2);
        public const int HPFband = 31;
        public const int LPFband = 32;
        private const double DefaultEQffCofA = 0;
        /// <summary>
        /// Bands per line. Loops run up to 2 * EQ_BandNum - 1 over the 66-slot arrays, so values
        /// above 33 make them index past the end.
        /// </summary>
        private int EQ_BandNum { get; set; }
        private EQbandParam[] m_EQParam = new EQbandParam[MaxBandX2];
        /// <summary>
        /// Per-slot magnitude and phase curves. Magnitude slots start as 1024 zeros; phase slots
        /// stay null until a phase is computed for them.
        /// </summary>
        private double[][] s_EQData = new double[MaxBandX2][];
        private double[][] p_EQData = new double[MaxBandX2][];
        private double[] gEQData = new double[1024];
        private double[] pEQData = new double[1024];
        private double[] gEQDataII = new double[1024];

        private EQfftCalculate coverfft = new EQfftCalculate();

        public bool enableEQ = true;
        /// <summary>
        /// Serializes the synchronous and threaded recalculations, which both write the shared
        /// curve arrays and sums.
        /// </summary>
        object stateObject = new object();

        EQfftCalculate INTcoverfft = new EQfftCalculate();

        // Constructor 
        public EQfftGenerator(int bandNumber)
        {
            // Allocates all 66 parameter slots and zeroed magnitude buffers up front, so a
            // recalculation can read any slot before setEQParam fills it.
            EQ_BandNum = bandNumber;
            for (int j = 0; j < MaxBandX2; j++)
            {
                m_EQParam[j] = new EQbandParam();
                s_EQData[j] = new double[1024];
            }
        }
        public void setBandNum(int  BandNUM)
        {
            EQ_BandNum = BandNUM;
        }

        
        /// <summary>
        /// Stores one slot's settings and passes them to the drawer; an index of 66 or more is
        /// ignored, and a negative one throws. Below slot 31 param itself is stored. From slot 31
        /// up, a new EQbandParam built from param with the flag true is stored instead, though the
        /// type sent to the drawer is still read from param.
        /// </summary>
        public void setEQParam(EQbandParam param, int eindex, EQdrawer fftD)
        {
            if (eindex < MaxBandX2)
            {
                if (eindex < EQfftGenerator.HPFband)
                {
                    m_EQParam[eindex] = param;
                    // FFTを描く時に現在どのEQ設定になっているのか、これで情報を伝達
                    fftD.setBlockData(param.Freq, param.Gain, param.QValue, param.EQtype, eindex);
                    fftD.setCureFlat(param.ByPass == 1, eindex, false);
                }
                else
                {
                    EQbandParam copyparam = new EQbandParam(param, true);
                    m_EQParam[eindex] = copyparam;
                    fftD.setBlockData(copyparam.Freq, copyparam.Gain, copyparam.QValue, param.EQtype, eindex);
                    fftD.setCureFlat(copyparam.ByPass == 1, eindex, false);
                }
            }
        }

        /// <summary>
        /// Synchronous recalculation. Everything, including the drawer calls, happens under
        /// stateObject, so another thread running either recalculation waits until the drawer has
        /// been updated.
        /// </summary>
        public void setFFTAdapter(EQdrawer fftDrawer)
        {
            bool isHasHLPF = fftDrawer.isHasHLPF;
            bool isSupportDoubleLine = fftDrawer.isSupportMutiLine;
            
            lock (stateObject)
            {
            clearWaveEQData();
            if (enableEQ)
            {
                for (int bindex = 0; bindex < EQ_BandNum; bindex++)
                {

                    EQbandParam param = m_EQParam[bindex];
                    s_EQData[bindex] = coverfft.calculateEQ_FFT(param.Gain, param.Freq, param.QValue, param.EQtype, param.ByPass);
                    for (int yojiro = 0; yojiro < 1024; yojiro++)
                    {
                        gEQData[yojiro] += s_EQData[bindex][yojiro];
                    }

                    if (fftDrawer.isPhase == true)
                    {
                        p_EQData[bindex] = coverfft.calculateEQ_PHASE(param.Gain, param.Freq, param.QValue, param.EQtype, param.ByPass);
                        for (int yojiro = 0; yojiro < 1024; yojiro++)
                        {
                            pEQData[yojiro] += p_EQData[bindex][yojiro];
                        }
                    }
                }
            }

            // The high-pass (first argument 0) and low-pass (1) curves are added even when
            // enableEQ is false; the filter type is narrowed to a byte first.
            if (isHasHLPF)
            {
                // HPF
                s_EQData[HPFband] = coverfft.calculateHLPF_FFT(0, (byte)m_EQParam[HPFband].EQtype, m_EQParam[HPFband].Freq);
                for (int yojiro = 0; yojiro < 1024; yojiro++)
                {
                    gEQData[yojiro] += s_EQData[HPFband][yojiro];
                }
                //LPF
                s_EQData[LPFband] = coverfft.calculateHLPF_FFT(1, (byte)m_EQParam[LPFband].EQtype, m_EQParam[LPFband].Freq);
                for (int yojiro = 0; yojiro < 1024; yojiro++)
                {
                    gEQData[yojiro] += s_EQData[LPFband][yojiro];
                }

                if (fftDrawer.isPhase == true)
                {
                    // HPF
                    p_EQData[HPFband] = coverfft.calculateHLPF_PHASE(0, (byte)m_EQParam[HPFband].EQtype, m_EQParam[HPFband].Freq);
                    for (int yojiro = 0; yojiro < 1024; yojiro++)
                    {
                        pEQData[yojiro] += p_EQData[HPFband][yojiro];
                    }
                    //LPF
                    p_EQData[LPFband] = coverfft.calculateHLPF_PHASE(1, (byte)m_EQParam[LPFband].EQtype, m_EQParam[LPFband].Freq);
                    for (int yojiro = 0; yojiro < 1024; yojiro++)
                    {
                        pEQData[yojiro] += p_EQData[LPFband][yojiro];
                    }
                }
            }

            if (isSupportDoubleLine)
            {
                for (int bindex = EQ_BandNum; bindex < EQ_BandNum * 2; bindex++)
                {
                    EQbandParam param = m_EQParam[bindex];
                    s_EQData[bindex] = coverfft.calculateEQ_FFT(param.Gain, param.Freq, param.QValue, param.EQtype, param.ByPass);
                    for (int yojiro = 0; yojiro < 1024; yojiro++)
                    {
                        gEQDataII[yojiro] += s_EQData[bindex][yojiro];
                    }
                }
                if (isHasHLPF)
                {
                    int tmpBIndx = EQMax * 2 - 2; //64
                    // HPF
                    s_EQData[tmpBIndx] = coverfft.calculateHLPF_FFT(0,
                        (byte)m_EQParam[tmpBIndx].EQtype,
                        m_EQParam[tmpBIndx].Freq);
                    for (int yojiro = 0; yojiro < 1024; yojiro++)
                    {
                        gEQDataII[yojiro] += s_EQData[tmpBIndx][yojiro];
                    }
                    tmpBIndx = EQMax * 2 - 1; // 65
                    //LPF
                    s_EQData[tmpBIndx] = coverfft.calculateHLPF_FFT(1,
                        (byte)m_EQParam[tmpBIndx].EQtype,
                        m_EQParam[tmpBIndx].Freq);
                    for (int yojiro = 0; yojiro < 1024; yojiro++)
                    {
                        gEQDataII[yojiro] += s_EQData[tmpBIndx][yojiro];
                    }
                }
            }

            for (int bindex = 0; bindex < EQ_BandNum * 2; bindex++)
            {
                fftDrawer.set_CurveEQData(bindex, s_EQData[bindex]);
            }

            if (isHasHLPF)
            {
                fftDrawer.set_CurveEQData(HPFband, s_EQData[HPFband]);
                fftDrawer.set_CurveEQData(LPFband, s_EQData[LPFband]);
            }
            fftDrawer.setGlobalEQData(gEQData, 0);

            if (isSupportDoubleLine)
            {
                fftDrawer.setGlobalEQData(gEQDataII, 1);
            }

            if (fftDrawer.isPhase == true)
            {
                fftDrawer.setGlobalPhaseData(pEQData, 0);
            }
            }
        }

        public void setFFTAdapter(EQdrawer fftDrawer, bool Nthread)
        {
            bool isHasHLPF = fftDrawer.isHasHLPF;
            bool isSupportDoubleLine = fftDrawer.isSupportMutiLine;

            lock (stateObject)
            {
                Thread graphThread = new Thread(delegate ()
                {
                    double[][] sCopy;
                    double[] gCopy;
                    double[] gCopyII;
                    lock (stateObject)
                    {
                    clearWaveEQData();
                    for (int bindex = 0; bindex < EQ_BandNum; bindex++)
                    {

                        EQbandParam param = m_EQParam[bindex];
                        s_EQData[bindex] = INTcoverfft.calculateEQ_FFT(param.Gain, param.Freq, param.QValue, param.EQtype, param.ByPass);
                        for (int yojiro = 0; yojiro < 1024; yojiro++)
                        {
                            gEQData[yojiro] += s_EQData[bindex][yojiro];
                        }
                    }

                    if (isHasHLPF)
                    {
                        // HPF
                        s_EQData[HPFband] = INTcoverfft.calculateHLPF_FFT(0, (byte)m_EQParam[HPFband].EQtype, m_EQParam[HPFband].Freq);
                        for (int yojiro = 0; yojiro < 1024; yojiro++)
                        {
                            gEQData[yojiro] += s_EQData[HPFband][yojiro];
                        }
                        //LPF
                        s_EQData[LPFband] = INTcoverfft.calculateHLPF_FFT(1, (byte)m_EQParam[LPFband].EQtype, m_EQParam[LPFband].Freq);
                        for (int yojiro = 0; yojiro < 1024; yojiro++)
                        {
                            gEQData[yojiro] += s_EQData[LPFband][yojiro];
                        }
                    }

                    if (isSupportDoubleLine)
                    {
                        for (int bindex = EQ_BandNum; bindex < EQ_BandNum * 2; bindex++)
                        {
                            EQbandParam param = m_EQParam[bindex];
                            s_EQData[bindex] = INTcoverfft.calculateEQ_FFT(param.Gain, param.Freq, param.QValue, param.EQtype, param.ByPass);
                            for (int yojiro = 0; yojiro < 1024; yojiro++)
                            {
                                gEQDataII[yojiro] += s_EQData[bindex][yojiro];
                            }
                        }
                        if (isHasHLPF)
                        {
                            int tmpBIndx = EQMax * 2 - 2; //64
                            // HPF
                            s_EQData[tmpBIndx] = INTcoverfft.calculateHLPF_FFT(0,
                                (byte)m_EQParam[tmpBIndx].EQtype,
                                m_EQParam[tmpBIndx].Freq);
                            for (int yojiro = 0; yojiro < 1024; yojiro++)
                            {
                                gEQDataII[yojiro] += s_EQData[tmpBIndx][yojiro];
                            }
                            tmpBIndx = EQMax * 2 - 1; // 65
                            //LPF
                            s_EQData[tmpBIndx] = INTcoverfft.calculateHLPF_FFT(1,
                                (byte)m_EQParam[tmpBIndx].EQtype,
                               m_EQParam[tmpBIndx].Freq);
                            for (int yojiro = 0; yojiro < 1024; yojiro++)
                            {
                                gEQDataII[yojiro] += s_EQData[tmpBIndx][yojiro];
                            }
                        }
                    }
                    // Array.Clone is shallow. gCopy and gCopyII are independent copies of the
                    // sums, so a later call clearing or adding into them cannot change what the UI
                    // receives. sCopy copies only the outer array and keeps the band array
                    // references held at this moment, even if later calls reassign slots.
                    sCopy = (double[][])s_EQData.Clone();
                    gCopy = (double[])gEQData.Clone();
                    gCopyII = (double[])gEQDataII.Clone();
                    }

                    // Invoke blocks the worker until the UI thread has applied the curves. Because
                    // it is called after the lock is released, a UI thread waiting on stateObject
                    // in the synchronous overload cannot deadlock with this worker.
                    fftDrawer.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        for (int bindex = 0; bindex < EQ_BandNum * 2; bindex++)
                        {
                            fftDrawer.set_CurveEQData(bindex, sCopy[bindex]);
                        }

                        if (isHasHLPF)
                        {
                            fftDrawer.set_CurveEQData(HPFband, sCopy[HPFband]);
                            fftDrawer.set_CurveEQData(LPFband, sCopy[LPFband]);
                        }

                        fftDrawer.setGlobalEQData(gCopy, 0);
                        if (isSupportDoubleLine)
                        {
                            fftDrawer.setGlobalEQData(gCopyII, 1);
                        }
                    }));
                }
                );            //スレッド定義

                graphThread.Start();
            }
        }

        /// <summary>
        /// Displays the response of an FIR filter given by its impulse samples at sampleRate. It
        /// uses slot 0 only and its own calculator, and does not take stateObject. When bypass is 1
        /// the drawer is told slot 0 is flat, and the pushed total stays all zeros from
        /// clearWaveEQData.
        /// </summary>
        public void setFFTAdapter(EQdrawer fftDrawer, double[] impulse, byte bypass, int sampleRate)
        {

            EQfftCalculate coverfft = new EQfftCalculate();

            clearWaveEQData();
            if (bypass == 1)
            {
                fftDrawer.setCureFlat(true, 0, false);
            }
            else
            {
                s_EQData[0] = coverfft.calculateFIR_FFT(impulse, sampleRate);
                for (int yojiro = 0; yojiro < 1024; yojiro++)
                {
                    gEQData[yojiro] += s_EQData[0][yojiro];
                }

                if (fftDrawer.isPhase == true)
                {
                    p_EQData[0] = coverfft.calculateFIR_PHASE(impulse, sampleRate);
                    for (int yojiro = 0; yojiro < 1024; yojiro++)
                    {
                        pEQData[yojiro] += p_EQData[0][yojiro];
                    }
                }
            }
            fftDrawer.setGlobalEQData(gEQData, 0);
            if (fftDrawer.isPhase == true)
            {
                fftDrawer.setGlobalPhaseData(pEQData, 0);
            }
        }

        /// <summary>
        /// Zeroes the three running sums. The recalculations build them with +=, so without this a
        /// second identical call would show every point doubled, for example -3 becoming -6.
        /// </summary>
        public void clearWaveEQData()
        {
            Array.Clear(gEQData, 0, 1024);
            Array.Clear(gEQDataII, 0, 1024);
            Array.Clear(pEQData, 0, 1024);
        }
        /// <summary>
        /// Zeroes the band curves in slots 0 to 2 * EQ_BandNum - 1 in place. Filter slots are
        /// cleared only when they fall in that range, and the running sums are left untouched.
        /// </summary>
        public void clearBandEQData()
        {
            for (int bindex = 0; bindex < EQ_BandNum * 2; bindex++)
            {
                Array.Clear(s_EQData[bindex], 0, 1024);
            }
        }


    }

}
