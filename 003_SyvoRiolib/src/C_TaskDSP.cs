/*
 * Tracks what each DSP device is busy with and gates shared activity around that work. SetWork
 * records a job in a 255-slot table indexed by device ID. For blocking job types it switches off
 * VU, detail requests and the UDP-free flag. UDPsuccess or SceneRES later clears the slot and
 * restores those flags, so the two calls must be paired for each job. Firmware update records are
 * kept one per device in a growing array, which BootmodeRES consults. DetailManage holds the
 * detail-request gate and a 500 ms timer.
 */
using System;
using System.Collections.Generic;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    public class C_TaskList
    {
        public int DeviceID;
        public WorkType typework;
        public ProcessState state;
        public int WaitCount;
        /// <summary>
        /// A new entry has no device (-1), no work type and Idle state; the byte argument is not
        /// read.
        /// </summary>
        public C_TaskList(byte n)
        {
            DeviceID = -1;
            typework = WorkType.NON_TYPE;
            state = ProcessState.Idle;
            WaitCount = 0;
        }
    }

    public class TaskDSP : kStruct
    {
        private int deviceCount;

        private bool _UDPbusy;
        public int UDPbusyID;
        private bool _VUenable;
        public DetailManage Detail = new DetailManage();
        /// <summary>
        /// Pending (device, work) pairs, at most one entry per pair because AddTask checks
        /// SearchTask first.
        /// </summary>
        private List<C_TaskList> TaskList = new List<C_TaskList>();
        struct deviceWork
        {
            public int DeviceID;
            public WorkType typework;
        };
        /// <summary>
        /// Slot n always belongs to device ID n, so callers must pass a device ID from 0 to 254 or
        /// the indexing throws.
        /// </summary>
        deviceWork[] WorkList = new deviceWork[255];
        kSTATE _StartupRDY = kSTATE.Wait;

        public TaskDSP()
        {
            for (int n = 0; n < WorkList.Length; n++)
            {
                WorkList[n].DeviceID = n;
                WorkList[n].typework = WorkType.NON_TYPE;
            }
        }
        /// <summary>
        /// Returns the index of the first entry matching both device and work type, or -1 when none
        /// matches, including on an empty list.
        /// </summary>
        private int SearchTask(int devID, WorkType wrk)
        {
            int ret;
            ret = -1;
            for (int n = 0; n < TaskList.Count; n++)
            {
                if (TaskList[n].DeviceID == devID && TaskList[n].typework == wrk)
                {
                    ret = n;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// A new pair enters as Waiting with a zero wait count; a repeated pair is ignored rather
        /// than queued twice.
        /// </summary>
        private void AddTask(int devID, WorkType wrk)
        {
            if (SearchTask(devID, wrk) < 0)
            {
                C_TaskList tmp = new C_TaskList(0);
                tmp.DeviceID = devID;
                tmp.typework = wrk;
                tmp.state = ProcessState.Waiting;
                tmp.WaitCount = 0;
                TaskList.Add(tmp);
            }
        }

        /// <summary>
        /// Removes only the first match and stops, which is enough because AddTask never stores
        /// duplicates.
        /// </summary>
        private void RemoveTask(int devID, WorkType wrk)
        {
            for (int n = 0; n < TaskList.Count; n++)
            {
                if (TaskList[n].DeviceID == devID && TaskList[n].typework == wrk)
                {
                    TaskList.RemoveAt(n);
                    break;
                }
            }
        }

        /// <summary>
        /// Promotes every Waiting entry to Working in one pass; entries already Working or Idle are
        /// left unchanged.
        /// </summary>
        private void DoTask()
        {
            for (int devID = 0; devID < TaskList.Count; devID++)
            {
                if (TaskList[devID].state == ProcessState.Waiting)
                {
                    TaskList[devID].state = ProcessState.Working;
                }
            }
        }

        public bool UDPbusy
        {
            get { return _UDPbusy; }
            set { _UDPbusy = value; }
        }

        public bool VUenable
        {
            get { return _VUenable; }
        }
        public void EnableVU() { _VUenable = true; }
        public void DisableVU() { _VUenable = false; }

        public bool SearchDeviceEnable {
            get;set;
        }

        public kSTATE StartupRDY
        {
            get { return _StartupRDY; }
        }

        /// <summary>
        /// Search can only be enabled after startup succeeds, so CheckSearchEnable must run after
        /// _StartupRDY is set.
        /// </summary>
        public void StartupSuccess()
        {
            _StartupRDY = kSTATE.Success;
            EnableVU();
            CheckSearchEnable();
        }

        /// <summary>
        /// Asks the device for one detail; the answer comes back through ConnDSP.evnDEVresponse.
        /// </summary>
        public void GetDeviceDetail(int devID, kDetail detail)
        {
            DSPdata.DeviceAr[devID].GetAbility(detail);
        }

        /// <summary>
        /// With all, starts the device's detail requests again from NAME; every detail not yet
        /// answered is asked for in turn.
        /// </summary>
        public void GetDeviceDetail(int devID, bool all)
        {
            if (all)
                DSPdata.DeviceAr[devID].GetAbility(kDetail.NAME);
        }

        public void CheckSearchEnable(){
            // Both conditions are needed: a PC not in MASTER mode never enables device search,
            // even after startup.
            if (StartupRDY == kSTATE.Success && ConnPC.MyPCdata.pcMode == PC_MODE.MASTER)
            {
                SearchDeviceEnable = true;
                if (DanteEnable) Dnet.DAPsearchEnable();
            }
        }

        #region - Boot Mode -

        /// <summary>
        /// If boot request is sent, check completion state.
        /// After reboot, check
        /// </summary>
        public bool BootmodeRES(int devID)
        {
            // Marks the device as busy with FirmwareRES before checking, so VU and detail requests
            // stay off until UDPsuccess is called.
            SetWork(WorkType.FirmwareRES, devID);
            return CheckInternalUpdate(devID);
        }
        #endregion

        private int devUpdateNum;
        public FirmwareUpdate[] devFWupdate = new FirmwareUpdate[0];

        #region - Update Firmware -
        /// <summary>
        /// Firmware Update Process
        /// </summary>
        public void FirmwarePacketRES(int devID)
        {
        }

        #region - Check Update Process -
        public kSTATE FirmwareInitialData(byte[] data,int devID)
        {
            bool isNew = true;
            int pos=0;
            // Linear search over the first devUpdateNum records for one already belonging to
            // devID.
            for(int n = 0; n < devUpdateNum; n++)
            {
                if (devFWupdate[n].DeviceID == devID)
                {
                    isNew = false;
                    pos = n;
                    break;
                }
            }
            // For example, the first call for device 5 raises devUpdateNum from 0 to 1 and fills
            // slot 0. A second call for device 5 finds slot 0 and replaces it with a fresh
            // FirmwareUpdate, leaving the count at 1.
            if (isNew)
            {
                devUpdateNum++;
                Array.Resize(ref devFWupdate, devUpdateNum);
                devFWupdate[devUpdateNum - 1] = new FirmwareUpdate();
                return devFWupdate[devUpdateNum - 1].initialData(data,devID);
            }
            else
            {
                devFWupdate[pos] = new FirmwareUpdate();
                return devFWupdate[pos].initialData(data, devID);
            }
        }

        /// <summary>
        /// True while any record for the device has not reached Success; false when there is no
        /// record for it.
        /// </summary>
        private bool CheckInternalUpdate(int devID)
        {
            for (int n = 0; n < devUpdateNum; n++)
            {
                if(devFWupdate[n] != null)
                {
                    if (devFWupdate[n].DeviceID == devID && devFWupdate[n].UpdateState!=kSTATE.Success) return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// End Information or Reset
        /// </summary>
        public void CancelUpdateFirmware(int devID)
        {
        }
        #endregion
        public void UDPsuccess(WorkType wrk)
        {
            // Reverses the flags SetWork(wrk) sets for blocking work types; the wrk argument does
            // not affect the result.
            UDPbusy = false;
            Detail.GetDetailEnable = true;
            EnableVU();
        }
        public void UDPsuccess(int devID, WorkType wrk)
        {
            // Clears the device's slot before restoring the shared flags, so the next SetWork for
            // this device starts from NON_TYPE.
            WorkList[devID].typework = WorkType.NON_TYPE;
            DSPdata.DeviceAr[devID].SetWorkSuccess();
            UDPsuccess(wrk);
        }

        public void SetWork(WorkType wrk)
        {
            // Only these four work types block UDP traffic; any other type leaves VU, detail
            // requests and UDPbusy as they were.
            if (wrk == WorkType.RecivePKT || wrk == WorkType.StartBootMODE || wrk == WorkType.FirmwareRES || wrk == WorkType.SceneLoad)
            {
                DisableVU();
                Detail.GetDetailEnable = false;
                UDPbusy = true;
            }
        }
        public void SetWork(WorkType wrk,int devID)
        {
            // UDPbusyID always takes the latest device, even for work types that do not set
            // UDPbusy.
            UDPbusyID = devID;
            WorkList[devID].typework = wrk;
            SetWork(wrk);
            if(wrk == WorkType.SceneLoad)
            {
                DSPdata.DeviceAr[devID].LoadScene(true);
                // Unsubscribing before subscribing keeps a single SceneRES handler when scene
                // loads repeat on the same device.
                DSPdata.DeviceAr[devID].evnScene -= SceneRES;
                DSPdata.DeviceAr[devID].evnScene += SceneRES;
                // Returning here means SceneLoad never reaches the FirmwareRES busy marking below.
                return;
            }
            if (wrk == WorkType.FirmwareRES) DSPdata.arrDevice[devID].Busy = EbusyType.FirmwareUpdate;
            
        }
        public event DeviceCommand evnSceneRES;
        private void SceneRES(kSTATE stat,int devID)
        {
            // A failed scene result leaves the slot, UDPbusy and the disabled VU in place; only
            // Success releases them.
            if (stat == kSTATE.Success)
            {
                WorkList[devID].typework = WorkType.NON_TYPE;
                if (evnSceneRES != null) evnSceneRES(devID);
                UDPsuccess(WorkType.SceneLoad);
            }
        }
    }

    public class DetailManage : kStruct
    {
        private System.Timers.Timer? tmrDetailGET;
        private int DeviceID;
        public bool GetDetailEnable = true;

        public kSTATE stat = kSTATE.Not_Use;
        private int tmrCount;
        void tmrStart()
        {
            tmrCount = 0;
            stat = kSTATE.Wait;
            // Each start creates a new 500 ms timer and resets the count and state.
            tmrDetailGET = new(500);
            tmrDetailGET.Start();

        }

        void tmrStop()
        {
            tmrDetailGET.Stop();
            tmrDetailGET.Close();
            stat = kSTATE.Not_Use;
        }


        public void StopGetDetail()
        {
            // The null-conditional calls let this run before any timer has been created.
            tmrDetailGET?.Stop();
            tmrDetailGET?.Close();
            stat = kSTATE.Not_Use;
        }
    }

}
