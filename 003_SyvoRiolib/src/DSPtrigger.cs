/*
 * Runs a once-a-second keepalive loop for networked DSP units, plus a 100 ms identify blinker. On
 * each tick of StartTimmer's PeriodicTimer, TrigAliveBackground is called. In master mode it fans
 * out device liveness work (UpdateDSPalive, then SendAliveHandShake for each unit), power-core and
 * Dante ticks, and a periodic server alive request. In client mode it runs ClientCheckSceneLoad
 * until every unit reports a loaded scene. The static fields are shared by the loop, the
 * thread-pool tasks it starts and the identify timer. Each unit's AliveCount in arrDevice counts
 * ticks and decides when to connect, search or disconnect.
 */
using System;
using System.Diagnostics.Tracing;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualBasic;
using static SyvoRio.lib.DataStruct;


namespace SyvoRio.lib
{
    public class DSPtrigger : DSPdata
    {

        /// <summary>
        /// Created by IdentityDevice and torn down by IdentStop; null means no identify blinking is
        /// running.
        /// </summary>
        private static System.Timers.Timer tmrIdentityDevice = null;
        private static System.Threading.PeriodicTimer tmrPeriodic = null;
        /// <summary>
        /// Advanced by two on a completed TrigAliveBackground pass, or by one when master mode
        /// returns early because the network isn't ready.
        /// </summary>
        public static uint tmrAliveCount = 0;
        /// <summary>
        /// Counts ticks for the server alive request: it goes 0, 1, 2, 3, and the tick that finds
        /// it at 3 sends the request and resets it, so one request goes out every fourth tick while
        /// online.
        /// </summary>
        private static byte TrigNum = 0;
        /// <summary>
        /// Index of the unit being identified; any negative value means none. UpdateDSPalive reads
        /// it to start or stop blinking, and SendAliveHandShake reads it to skip that unit's normal
        /// handshake.
        /// </summary>
        public static int DeviceIdentity = -1;
        /// <summary>
        /// Makes a second IdentityDevice call only retarget the running timer instead of creating
        /// another.
        /// </summary>
        private static bool identTMRstate = false;
        /// <summary>
        /// Flipped between 0 and 1 on each identify tick and sent as the identify state.
        /// </summary>
        private static byte identLstate = 0;
        /// <summary>
        /// Step added to a unit's AliveCount on each handshake pass.
        /// </summary>
        private static int AliveCountMinus = 1;
        /// <summary>
        /// Written by ClientCheckSceneLoad; once true, client ticks stop checking scenes.
        /// </summary>
        public static bool AlldeviceSceneSuccess = false;

        public static void SetTimer()
        {



        }

        /// <summary>
        /// The method returns to its caller at the first await, so callers don't wait for the loop;
        /// the loop ends on the first tick that sees ClosedStart set.
        /// </summary>
        public static async void StartTimmer()
        {
            tmrPeriodic = new PeriodicTimer(TimeSpan.FromSeconds(1));

            try
            {
                while (await tmrPeriodic.WaitForNextTickAsync())
                {
                    if (kStruct.ClosedStart) return;
                    // The master flips the shared LED phase here, before TrigAliveBackground, so
                    // every handshake sent during this tick carries the same ledState.
                    if (ConnPC.MyPCdata.pcMode == kStruct.PC_MODE.MASTER)
                    {
                        if(kStruct.ledState==0)
                        {
                            kStruct.ledState = 1;
                        }
                        else
                        {
                            kStruct.ledState = 0;
                        }

                    }



                    TrigAliveBackground();


                }
            }
            catch (OperationCanceledException)
            {
            }

        }

        /// <summary>
        /// Does the same work as TrigAliveBackground but runs every step inline and flips the LED
        /// phase itself.
        /// </summary>
        private static void TrigAlive()
        {
            if (kStruct.ClosedStart) return;
            tmrAliveCount++;
            if (ConnPC.MyPCdata.pcMode == kStruct.PC_MODE.MASTER)
            {
                if (kStruct.ledState == 0)
                {
                    kStruct.ledState = 1;
                }
                else
                {
                    kStruct.ledState = 0;
                }
                // Nothing further happens in master mode until the network is ready, including the
                // PC alive update below.
                if (kStruct.NetworkRDY == false) return;

                    // UpdateDSPalive and PcoreDeviceAlive run inline here, so this tick waits
                    // until they finish.
                    UpdateDSPalive();
                    
                    PowerCoreTrigger.PcoreDeviceAlive();




                if (kStruct.DanteEnable)
                {
                    try
                    {
                        Dnet.AliveTick();
                    }
                    catch (Exception ex){ }
                }



                if (kStruct.OnlineRDY == true)
                {

                    if (TrigNum > 2)
                    {
                        TrigNum = 0;
                        ConnServer.REQ_CTR_ALIVE();

                    }
                    else
                    {
                        TrigNum++;
                    }

                }
            }
            else // client mode
            {
                if (DSPtask.StartupRDY != kSTATE.Success) return;
                if (ConnDSP.CreateDeviceModule == false) return;
                if (AlldeviceSceneSuccess == false)
                {
                    ClientCheckSceneLoad();
                }

            }
            // tmrAliveCount is also raised at the top of this method, so each completed pass adds
            // two.
            ConnPC.UpdatePCalive();
            
            tmrAliveCount++;


        }


        /// <summary>
        /// This is the per-second tick body, called from StartTimmer. It differs from TrigAlive in
        /// that device, power-core and PC alive work is handed to the thread pool.
        /// </summary>
        private static void TrigAliveBackground()
        {

            tmrAliveCount++;
            if (ConnPC.MyPCdata.pcMode == kStruct.PC_MODE.MASTER)
            {

                if (kStruct.NetworkRDY == false) return;

                // These two tasks are not awaited. They can overlap with the rest of this tick,
                // and with the next tick if a pass takes longer than a second.
                Task.Run(() =>
                {
                    UpdateDSPalive();

                });

                Task.Run(() =>
                {
                    PowerCoreTrigger.PcoreDeviceAlive();
                });




                // Dante tick errors are caught and dropped so that they don't stop the server
                // alive step below.
                if (kStruct.DanteEnable)
                {
                    try
                    {
                        Dnet.AliveTick();
                    }
                    catch (Exception ex) { }
                }



                // Trace: TrigNum goes 0→1→2→3 over three ticks, and the fourth tick finds it above
                // 2, sends REQ_CTR_ALIVE and resets it, so a request goes out every four seconds.
                if (kStruct.OnlineRDY == true)
                {

                    if (TrigNum > 2)
                    {
                        TrigNum = 0;
                        ConnServer.REQ_CTR_ALIVE();

                    }
                    else
                    {
                        TrigNum++;
                    }

                }
            }
            else // client mode
            {
                // Client-side work waits until startup reports Success and the device modules
                // exist.
                if (DSPtask.StartupRDY != kSTATE.Success) return;
                if (ConnDSP.CreateDeviceModule == false) return;
                if (AlldeviceSceneSuccess == false)
                {
                    ClientCheckSceneLoad();
                }

            }

            // The PC alive update is dispatched in both modes, except on master ticks that
            // returned early because the network wasn't ready.
            Task.Run(() =>
            {
                ConnPC.UpdatePCalive();
            });
            
            tmrAliveCount++;


        }
        /// <summary>
        /// Advances every unit's receive tick, updates identify blinking, then sends a handshake to
        /// every unit. An exception from any TickRecive ends that first loop early and is reported
        /// through UserReport, but the handshakes still go out.
        /// </summary>
        private static void UpdateDSPalive()
        {
            if (devCount == 0) return;


            try
            {
                for (int i = 0; i < devCount; i++)
                {
                    DeviceAr[i].TickRecive();
                }

            }
            catch (Exception ex)
            {
                kStruct.UserReport = "UpdateDSPalive Error " + ex.Message;
            }

            // With VU enabled, blinking follows DeviceIdentity every second. A negative value
            // stops the timer; otherwise the LED phase is forced to 0 and the timer is started or
            // retargeted.
            if (DSPtask.VUenable == true)
            {
                if (DeviceIdentity < 0)
                {
                    IdentStop();
                }
                else
                {
                    kStruct.ledState = 0;
                    IdentityDevice(DeviceIdentity);
                }

            }
            for (int i1 = 0; i1 < devCount; i1++)
            {


                SendAliveHandShake(i1);

            }
        }

        /// <summary>
        /// For a unit above BOOT_MODE, this advances its AliveCount and sends the LED-phase
        /// handshake. For a unit at or below BOOT_MODE, it uses AliveCount to alternate connect
        /// attempts and searches. Units with an empty address, or that are updating, are skipped.
        /// </summary>
        public static void SendAliveHandShake(int dspID)
        {
            string ipaddr = arrDevice[dspID].devIPstring;
            if (ipaddr == "") return;
            // CheckIP returns false on an address part that is not a number from 0 to 255, so a
            // unit with a bad address string is skipped here.
            if (CheckIP(dspID) == false) return;
            if (arrDevice[dspID].dev_Mode == kStruct.DEV_MODE.UPDATETING) return;
            if (DeviceAr[dspID].DeviceState == kSTATE.Updateing) return;

            if ((byte)arrDevice[dspID].dev_Mode > (byte)kStruct.DEV_MODE.BOOT_MODE)
            {


                // Busy trace: AliveCount rises by one per tick, and the tick that finds it above 5
                // forces SetWorkSuccess and resets it to 0, so a busy state starting at count 0 is
                // cleared on the seventh tick.
                if (arrDevice[dspID].Busy != 0)
                {
                    if (arrDevice[dspID].AliveCount > 5)
                    {
                        DeviceAr[dspID].SetWorkSuccess();
                        arrDevice[dspID].AliveCount = 0;
                    }
                    else
                    {
                        arrDevice[dspID].AliveCount += AliveCountMinus;
                    }

                }
                else
                {
                    // A count of 0 is first moved to 1 and then raised again below, so this tick
                    // takes it from 0 to 2.
                    if (arrDevice[dspID].AliveCount == 0)
                    {
                        arrDevice[dspID].AliveCount += AliveCountMinus;
                    }

                    // Once the count exceeds 5, the unit is treated as lost and ManageDSP
                    // disconnects it.
                    if (arrDevice[dspID].AliveCount > 5)
                    {

                        // Trap BOOT Mode
                        if (arrDevice[dspID].dev_Mode != kStruct.DEV_MODE.BOOT_MODE && arrDevice[dspID].dev_Mode != kStruct.DEV_MODE.UPDATETING)
                        {

                            ManageDSP.SetDSPdisconnect(dspID);
                        }
                        else
                            arrDevice[dspID].AliveCount += AliveCountMinus;

                    }
                    else
                    {
                        arrDevice[dspID].AliveCount += AliveCountMinus;
                    }


                }
                if (arrDevice[dspID].dev_Mode == kStruct.DEV_MODE.BOOT_MODE)
                {
                    if (arrDevice[dspID].AliveCount == 0)
                    {
                        ManageDSP.DSPaliveReset(dspID);
                    }
                }



                // The unit being identified gets identify packets from Ident_Tick instead of this
                // handshake, so its LED follows the blink rather than the shared phase.
                if (DeviceIdentity != dspID)
                {


                    ConnDSP.DEVICE_HANDSHAKE(dspID, kStruct.ledState);
                   
                }

                DeviceAr[dspID].StartHandShake();





            }
            else
            {



                if ((byte)arrDevice[dspID].dev_Mode <= (byte)kStruct.DEV_MODE.BOOT_MODE)
                {


                    var applyIPdata = System.Net.IPAddress.Parse(ipaddr).GetAddressBytes();
                    // A unit outside the local IP group is flagged and sent an IP-group error
                    // addressed by its MAC; no connect is tried and its AliveCount is not
                    // advanced.
                    if (ManageNetwork.CheckIpGroup(applyIPdata) == false)
                    {
                        DeviceAr[dspID].chkIpGroup = false;
                        ConnDSP.sendUDP(MsgType.INFO_IPGROUP_ERROR, arrDevice[dspID].dsp_MAC);



                    }
                    else
                    {
                        DeviceAr[dspID].chkIpGroup = true;
                        // Trace: a count of 0 calls ConnectDSP and becomes 1. Counts 1–4 just
                        // advance. At 5, SearchDevice is sent and the count is set to -1, which
                        // the +1 below turns into 0, so the next tick connects again. That gives
                        // one connect and one search every six ticks.
                        if (arrDevice[dspID].AliveCount == 0)
                        {
                            ConnDSP.ConnectDSP(dspID);
                        }
                        else if (arrDevice[dspID].AliveCount >= 5)
                        {
                            ConnDSP.SearchDevice(ipaddr);
                            arrDevice[dspID].AliveCount = -1;
                        }
                        arrDevice[dspID].AliveCount += AliveCountMinus;
                    }
                }

            }
        }

        /// <summary>
        /// Looks only at the first four dot-separated parts, so a string with more parts still
        /// passes; an empty string or fewer than four parts returns false.
        /// </summary>
        public static bool CheckIP(int dspID)
        {
            char[] delmt = { '.' };
            string ip = arrDevice[dspID].devIPstring;
            if (ip == "") return false;
            var ipaddr = ip.Split(delmt);
            if (ipaddr.Length < 4) return false;
            byte[] applyIPdata;
            try
            {
                applyIPdata = new byte[4] { System.Convert.ToByte(ipaddr[0]), System.Convert.ToByte(ipaddr[1]), System.Convert.ToByte(ipaddr[2]), System.Convert.ToByte(ipaddr[3]) };
            }
            catch (Exception)
            {
                return false;
            }
            ManageNetwork.CheckIpGroup(applyIPdata);

            return true;
        }

        /// <summary>
        /// Walks the units in index order and stops at the first one that isn't ready, so at most
        /// one request (a device name or a scene load) goes out per call. The next call starts
        /// again from unit 0. The result is true only if every unit passes, which also holds when
        /// devCount is 0.
        /// </summary>
        public static void ClientCheckSceneLoad()
        {
            bool TrueSceneLoad = true;

            for (int i = 0; i < devCount; i++)
            {
                // Detail slot 2 is the state checked here; Loading means a reply is still pending,
                // so nothing is sent.
                if (arrDetail[i].DSP_Detail_State[2].state == kSTATE.Loading)
                {
                    TrueSceneLoad = false;
                    break;
                }
                if (arrDetail[i].DSP_Detail_State[2].state != kSTATE.Success)
                {
                    ConnPC.PC_DEVICE_NAME_REQ_SEND(new kStruct.tag_module_header (i,0,0));
                    TrueSceneLoad = false;
                    break;
                }
                if (DeviceAr[i].SceneLoadState == kSTATE.Loading)
                {
                    TrueSceneLoad = false;
                    break;
                }
                // Standby means no scene load has started yet; LoadScene starts one, and later
                // calls wait while the unit shows Loading.
                if(DeviceAr[i].SceneLoadState == kSTATE.Standby)
                {
                    ConnDSP.LoadScene(i);
                    TrueSceneLoad = false;
                    break;
                }

            }

            if (TrueSceneLoad == true)
            {
                AlldeviceSceneSuccess = true;
            }
            else
            {
                AlldeviceSceneSuccess = false;
            }
        }




        /// <summary>
        /// Acts only on units above BOOT_MODE. An idle unit gets a status request; a unit busy with
        /// TaskDetail whose DeviceTask is 0 has its work marked successful.
        /// </summary>
        public static void SendAliveStatus(int dspID)
        {




            if ((byte)arrDevice[dspID].dev_Mode > (byte)kStruct.DEV_MODE.BOOT_MODE)
            {



                if (arrDevice[dspID].Busy == 0)
                {



                    ConnDSP.STATUS_REQ(dspID);



                }
                else if (arrDevice[dspID].Busy == EbusyType.TaskDetail)
                {
                    if ((int)DeviceAr[dspID].DeviceTask == 0)
                    {
                        DeviceAr[dspID].SetWorkSuccess();
                    }
                }


                // DBidCount cycles from 0 to 11 and resets on the call that finds it above 10. So
                // over twelve calls, GET_DSP_DBID is sent once, on the call that raises the count
                // to 5.
                if (arrDevice[dspID].DBidCount > 10)
                {
                    arrDevice[dspID].DBidCount = 0;

                    

                }
                else
                {
                    arrDevice[dspID].DBidCount++;
                    if (arrDevice[dspID].DBidCount == 5)
                    {
                        ConnDSP.GET_DSP_DBID(dspID);
                    }
                }

            }
            
        }

        
        /// <summary>
        /// The target is always updated, but the timer is created only on the first call. Its
        /// Elapsed handler runs on a thread-pool thread.
        /// </summary>
        public static void IdentityDevice(int deviceID)
        {
            DeviceIdentity = deviceID;
            if (identTMRstate == true) return;
            identTMRstate = true;
            tmrIdentityDevice = new System.Timers.Timer();
            tmrIdentityDevice.Interval = 100;

            tmrIdentityDevice.Elapsed += Ident_Tick;
            tmrIdentityDevice.Start();



        }

        /// <summary>
        /// Does nothing when no timer exists. It clears the guard so the next IdentityDevice call
        /// builds a fresh timer, and it leaves DeviceIdentity unchanged.
        /// </summary>
        public static void IdentStop()
        {
            if (tmrIdentityDevice != null)
            {
                identTMRstate = false;
                tmrIdentityDevice.Stop();
                tmrIdentityDevice.Close();
                tmrIdentityDevice.Dispose();
                tmrIdentityDevice = null;
            }

        }
        /// <summary>
        /// Each 100 ms tick flips identLstate and sends it with the unit's checksum, so the unit
        /// receives alternating 0 and 1 states ten times a second.
        /// </summary>
        private static void Ident_Tick(Object? source, System.Timers.ElapsedEventArgs e)
        {
            if (DeviceIdentity < 0) return;
            string ipaddr = arrDevice[DeviceIdentity].devIPstring;
            
            if(identLstate == 0)
            {
                identLstate = 1;
            }
            else
            {
                identLstate = 0;
            }
            ConnDSP.sendUDP(ipaddr, MsgType.DEV_CMD_IDENTIFY, arrDevice[DeviceIdentity].checksum, identLstate);
        }

    }
}
