using static SyvoRio.lib.kStruct;

using System.Collections.Generic;

namespace SyvoRio.lib;

/// <summary>
/// 그룹 장비 클래스
/// </summary>
public class GroupDevice
{
    /// <summary>
    /// Cleared by GroupMemberReset and set by GroupMemberUpdate. While false, the MemberCount,
    /// MemberID and MemberIP getters rebuild the member lists before returning them.
    /// </summary>
    private bool MemberDataRDY;
    /// <summary>
    /// Change counter that rises on every rename, detail change, model change and member rebuild.
    /// Compare it with an earlier reading to see whether the group changed.
    /// </summary>
    public int RESupdate;
    private int _RESgroupMemberChange;

    // 멤버 관리
    private int _MemberCount;
    /// <summary>
    /// Holds indices into DSPdata.arrDevice, not device IDs. They are kept in step with _MemberIP,
    /// so the same index in both arrays refers to the same device.
    /// </summary>
    private int[] _MemberID = new int[0];
    
    private string[] _MemberIP = new string[0];

    /// <summary>
    /// Used only as a flag where a negative value means no model. The port counts below are read
    /// from the group record's ModelData, not looked up from this value.
    /// </summary>
    private int ModelID = -1; //	모델 ID

    public int GroupID = -1; // 그룹 ID

    /// <summary>
    /// 아날로그 입력 포트 수 읽기 전용 프로퍼티
    /// </summary>
    /// <value>
    /// 모델이 없으면 0을 반환합니다
    /// </value>
    public int Input_PORT_analog
    {
        get
        {
            // Without a model the count is 0, so loops bounded by it in CreateGroup run zero
            // times.
            if (ModelID < 0)
            {
                return 0;
            }

            // Reads the shared group record, so this value follows SetGroupModel even when ModelID
            // never changes.
            return ManageGroup.arrGroupDevice[GroupID].ModelData.input_port_analog;
        }
    }

    /// <summary>
    /// 디지털 입력 포트 수를 반환합니다
    /// </summary>
    /// <value>모델이 없으면 0</value>
    public int Input_PORT_digital
    {
        get
        {
            if (ModelID < 0)
            {
                return 0;
            }

            return ManageGroup.arrGroupDevice[GroupID].ModelData.input_port_digital;
        }
    }

    /// <summary>
    /// 아날로그 출력 포트 수를 반환합니다
    /// </summary>
    /// <value>
    /// 모델이 없으면 0
    /// </value>
    public int Output_PORT_analog
    {
        get
        {
            if (ModelID < 0)
            {
                return 0;
            }

            return ManageGroup.arrGroupDevice[GroupID].ModelData.output_port_analog;
        }
    }

    /// <summary>
    /// 디지털 출력 포트 수를 반환합니다
    /// </summary>
    /// <value>
    /// 모델이 없으면 0
    /// </value>
    public int Output_PORT_digital
    {
        get
        {
            if (ModelID < 0)
            {
                return 0;
            }

            return ManageGroup.arrGroupDevice[GroupID].ModelData.output_port_digital;
        }
    }

    /// <summary>
    /// DSP 입력 채널 수를 반환합니다
    /// </summary>
    /// <value>
    /// 모델이 없으면 0
    /// </value>
    public int Input_DSP
    {
        get
        {
            if (ModelID < 0)
            {
                return 0;
            }

            return ManageGroup.arrGroupDevice[GroupID].ModelData.Input_DSP;
        }
    }

    /// <summary>
    /// DSP 출력 채널 수를 반환합니다
    /// </summary>
    /// <value>
    /// 모델이 없으면 0
    /// </value>
    public int Output_DSP
    {
        get
        {
            if (ModelID < 0)
            {
                return 0;
            }

            return ManageGroup.arrGroupDevice[GroupID].ModelData.Output_DSP;
        }
    }

    /// <summary>
    /// 입력 그래픽 EQ 수를 반환합니다
    /// </summary>
    /// <value>모델이 없으면 0</value>
    public int Input_GEQ
    {
        get
        {
            if (ModelID < 0)
            {
                return 0;
            }

            return ManageGroup.arrGroupDevice[GroupID].ModelData.Input_GEQ;
        }
    }

    /// <summary>
    /// 출력 그래픽 EQ 수를 반환합니다
    /// </summary>
    /// <value>모델이 없으면 0</value>
    public int Output_GEQ
    {
        get
        {
            if (ModelID < 0)
            {
                return 0;
            }

            return ManageGroup.arrGroupDevice[GroupID].ModelData.Output_GEQ;
        }
    }

    /// <summary>
    /// 출력 RMS 리미터 형식을 반환합니다
    /// </summary>
    /// <value>LimiterFormat 반환</value>
    public LimiterFormat Output_Limit_RMS
    {
        get
        {
            if (ModelID < 0)
            {
                // With no model there is no limiter. CreateGroup then skips building the output
                // RMS and PEAK dynamics.
                return LimiterFormat.NON_LIMIT;
            }

            return ManageGroup.arrGroupDevice[GroupID].ModelData.Output_limit_rms;
        }
    }

    /// <summary>
    /// 출력 PEAK 리미터 형식을 반환합니다
    /// </summary>
    /// <value>LimiterFormat 반환</value>
    public LimiterFormat Output_Limit_PEAK
    {
        get
        {
            if (ModelID < 0)
            {
                return LimiterFormat.NON_LIMIT;
            }

            return ManageGroup.arrGroupDevice[GroupID].ModelData.Output_limit_peak;
        }
    }

    /// <summary>
    /// 입력 FIR 수를 반환합니다
    /// </summary>
    /// <value>모델이 없으면 0</value>
    public int Input_FIR
    {
        get
        {
            if (ModelID < 0)
            {
                return 0;
            }

            return ManageGroup.arrGroupDevice[GroupID].ModelData.Input_FIR;
        }
    }

    /// <summary>
    /// 출력 FIR 수를 반환합니다
    /// </summary>
    /// <value>모델이 없으면 0</value>
    public int Output_FIR
    {
        get
        {
            if (ModelID < 0)
            {
                return 0;
            }

            return ManageGroup.arrGroupDevice[GroupID].ModelData.Output_FIR;
        }
    }

    /// <summary>
    /// 기본 생성자
    /// </summary>
    public GroupDevice()
    {
        GroupID  = -1;
        ModelID = -1;
    }

    /// <summary>
    /// 생성자
    /// </summary>
    /// <param name="groupID">그룹 ID</param>
    /// <param name="modelID">모델 ID</param>
    public GroupDevice(int groupID, int modelID)
    {
        // GroupID indexes ManageGroup.arrGroupDevice and ManageGroup.arrFIRgroupData, so it must
        // be a valid slot in both arrays.
        GroupID        = groupID;
        // Starting not-ready makes the first member query build the lists from the shared records.
        MemberDataRDY = false;
        ModelID        = modelID;
    }

    /// <summary>
    /// RESgroup 멤버를 변경하는 Get 및 Set 프로퍼티입니다
    /// <para>
    /// Get: 현재 RESgroup 멤버를 반환합니다<br />
    /// Set: RESgroup 멤버를 설정하고 업데이트 횟수를 증가시킵니다
    /// </para>
    /// </summary>
    /// <value>RESgroup 멤버</value>
    public int RESgroupMemberChange
    {
        get => _RESgroupMemberChange;
        set
        {
            _RESgroupMemberChange = value;
            // Every assignment, including ++, also bumps RESupdate. A member rebuild therefore
            // counts as a general update too.
            RESupdate++;
        }
    }

    /// <summary>
    /// 새로운 그룹 장치를 생성합니다.
    /// </summary>
    public void CreateGroup()
    {
        // A group with no model is left uninitialised, with no defaults, channels or FIR data.
        if (ModelID < 0)
        {
            return;
        }

        // The defaults must be loaded first, because the channel loops below copy from Parameter.
        ManageGroup.arrGroupDevice[GroupID].Parameter = DSPdata.DefaultParam(ModelID);

        //  멤버 정보 ///////////////
        ManageGroup.arrGroupDevice[GroupID].MemberData = new tag_Member[255];

        // Always 255 slots, whatever the model. ImportMember and DeleteGroup index into this fixed
        // size.
        for (int i = 0; i < 255; i++)
        {
            ManageGroup.arrGroupDevice[GroupID].MemberData[i] = new tag_Member(1);
        }

        // Marks the lists ready without rebuilding them, so _MemberCount keeps its current value
        // until the next reset.
        MemberDataRDY = true; //	멤버 생성 완료

        ManageGroup.arrGroupDevice[GroupID].Status      = GROUP_STATUS.ACTIVE; //  생성 됨
        ManageGroup.arrGroupDevice[GroupID].MemberCount = 0; //   멤버 없음
        ManageGroup.arrGroupDevice[GroupID].sys_mute    = 1;

        // Truncated to a byte, so a GroupID of 256 or more wraps around (256 becomes 0).
        ManageGroup.arrGroupDevice[GroupID].Parameter.GroupID = (byte)GroupID;
        ManageGroup.arrGroupDevice[GroupID].GroupColorName    = "";

        ManageGroup.arrGroupDevice[GroupID].Matrix              = new byte[256];

        ManageGroup.arrGroupDevice[GroupID].InputData             = new DataStruct.tag_new_input[128];
        ManageGroup.arrGroupDevice[GroupID].OutputData            = new DataStruct.tag_new_output[128];

        ManageGroup.arrGroupDevice[GroupID].Input_GEQ             = new DataStruct.tag_geq[128];
        ManageGroup.arrGroupDevice[GroupID].Output_GEQ            = new DataStruct.tag_geq[128];

        ManageGroup.arrGroupDevice[GroupID].Input_Dynamic_RMS     = new DataStruct.tag_dynamic_exp[128];
        ManageGroup.arrGroupDevice[GroupID].Input_Dynamic_Peak    = new DataStruct.tag_dynamic_exp[128];
        ManageGroup.arrGroupDevice[GroupID].Output_Dynamic_RMS    = new DataStruct.tag_dynamic_exp[128];
        ManageGroup.arrGroupDevice[GroupID].Output_Dynamic_Peak   = new DataStruct.tag_dynamic_exp[128];
        ManageGroup.arrGroupDevice[GroupID].AFS                   = new DataStruct.tag_afs[128];

        ManageGroup.arrGroupDevice[GroupID].PortInputAnalog       = new DataStruct.tag_port[128];
        ManageGroup.arrGroupDevice[GroupID].PortOutputAnalog      = new DataStruct.tag_port[128];
        ManageGroup.arrGroupDevice[GroupID].PortInputDigital      = new DataStruct.tag_port[128];
        ManageGroup.arrGroupDevice[GroupID].PortOutputDigital     = new DataStruct.tag_port[128];


        // All 128 slots are built so every index is non-null. Only the first Input_DSP slots get
        // defaults.
        for (int i = 0; i < 128; i++)
        {
            int port = i;

            // The defaults only vary for the first four channels. Higher channels copy channel 3,
            // so i = 10 takes port 3's name, gain, EQ and delay.
            if (port > 3)
            {
                port = 3;
            }

            ManageGroup.arrGroupDevice[GroupID].InputData[i] = new DataStruct.tag_new_input(1);

            // Input_DSP is read through the property on every pass, so ModelData must already be
            // set on the group record.
            if (i < Input_DSP)
            {
                ManageGroup.arrGroupDevice[GroupID].InputData[i].name        = ManageGroup.arrGroupDevice[GroupID].Parameter.input[port].name;
                ManageGroup.arrGroupDevice[GroupID].InputData[i].gain        = ManageGroup.arrGroupDevice[GroupID].Parameter.input[port].gain;
                ManageGroup.arrGroupDevice[GroupID].InputData[i].Mute        = ManageGroup.arrGroupDevice[GroupID].Parameter.input[port].mute;
                ManageGroup.arrGroupDevice[GroupID].InputData[i].pol         = ManageGroup.arrGroupDevice[GroupID].Parameter.input[port].pol;
                ManageGroup.arrGroupDevice[GroupID].InputData[i].EQ          = ManageGroup.arrGroupDevice[GroupID].Parameter.in_eq[port];
                ManageGroup.arrGroupDevice[GroupID].InputData[i].Delay       = ManageGroup.arrGroupDevice[GroupID].Parameter.in_delay[port];
                ManageGroup.arrGroupDevice[GroupID].InputData[i].Link        = ManageGroup.arrGroupDevice[GroupID].Parameter.input[port].LinkGroup;
            }

            ManageGroup.arrGroupDevice[GroupID].Input_Dynamic_RMS[i]   = new DataStruct.tag_dynamic_exp(1);
            ManageGroup.arrGroupDevice[GroupID].Input_Dynamic_Peak[i]  = new DataStruct.tag_dynamic_exp(1);
        }

        for (int i = 0; i < 128; i++)
        {
            // Same clamp as the input loop: any output above index 3 copies the defaults of output
            // 3.
            int port = i;

            if (port > 3)
            {
                port = 3;
            }

            ManageGroup.arrGroupDevice[GroupID].OutputData[i] = new DataStruct.tag_new_output(1);

            if (i < Output_DSP)
            {
                ManageGroup.arrGroupDevice[GroupID].OutputData[i].name        = ManageGroup.arrGroupDevice[GroupID].Parameter.output[port].name;
                ManageGroup.arrGroupDevice[GroupID].OutputData[i].Mute        = ManageGroup.arrGroupDevice[GroupID].Parameter.output[port].mute;
                ManageGroup.arrGroupDevice[GroupID].OutputData[i].pol         = ManageGroup.arrGroupDevice[GroupID].Parameter.output[port].pol;
                ManageGroup.arrGroupDevice[GroupID].OutputData[i].FirBypass   = ManageGroup.arrGroupDevice[GroupID].Parameter.fir_bypass[port];
                ManageGroup.arrGroupDevice[GroupID].OutputData[i].Gain        = ManageGroup.arrGroupDevice[GroupID].Parameter.output[port].gain;
                ManageGroup.arrGroupDevice[GroupID].OutputData[i].EQ          = ManageGroup.arrGroupDevice[GroupID].Parameter.out_eq[port];
                ManageGroup.arrGroupDevice[GroupID].OutputData[i].XOVER       = ManageGroup.arrGroupDevice[GroupID].Parameter.outxover[port];
                ManageGroup.arrGroupDevice[GroupID].OutputData[i].Delay       = ManageGroup.arrGroupDevice[GroupID].Parameter.out_delay[port];
                ManageGroup.arrGroupDevice[GroupID].OutputData[i].peak_limit  = ManageGroup.arrGroupDevice[GroupID].Parameter.peak_limit[port];
                ManageGroup.arrGroupDevice[GroupID].OutputData[i].rms_limit   = ManageGroup.arrGroupDevice[GroupID].Parameter.rms_limit[port];
                ManageGroup.arrGroupDevice[GroupID].OutputData[i].Link        = ManageGroup.arrGroupDevice[GroupID].Parameter.output[port].LinkGroup;
            }

            ManageGroup.arrGroupDevice[GroupID].AFS[i] = new DataStruct.tag_afs();
        }

        for (int i = 0; i < 128; i++)
        {
            ManageGroup.arrGroupDevice[GroupID].PortInputAnalog[i] = new DataStruct.tag_port(1);
            ManageGroup.arrGroupDevice[GroupID].PortInputDigital[i] = new DataStruct.tag_port(1);
            ManageGroup.arrGroupDevice[GroupID].PortOutputAnalog[i] = new DataStruct.tag_port(1);
            ManageGroup.arrGroupDevice[GroupID].PortOutputDigital[i] = new DataStruct.tag_port(1);
        }

        // Each GEQ receives the model's GEQ count as its constructor argument. Slots past that
        // count stay default.
        for (int i = 0; i < Input_GEQ; i++)
        {
            ManageGroup.arrGroupDevice[GroupID].Input_GEQ[i] = new DataStruct.tag_geq((byte)Input_GEQ);
        }

        for (int i = 0; i < Output_GEQ; i++)
        {
            ManageGroup.arrGroupDevice[GroupID].Output_GEQ[i] = new DataStruct.tag_geq((byte)Output_GEQ);
        }

        //	출력 RMS 제한 설정
        if ((byte)Output_Limit_RMS > 0)
        {
            for (int i = 0; i < Output_DSP; i++)
            {
                ManageGroup.arrGroupDevice[GroupID].Output_Dynamic_RMS[i] = new DataStruct.tag_dynamic_exp(1);
            }
        }

        //	출력 PEAK 제한 설정
        if ((byte)Output_Limit_PEAK > 0)
        {
            for (int i = 0; i < Output_DSP; i++)
            {
                ManageGroup.arrGroupDevice[GroupID].Output_Dynamic_Peak[i] = new DataStruct.tag_dynamic_exp(1);
            }
        }

        // FIR storage is sized to the model's DSP channel counts and lives in a separate array
        // keyed by the same GroupID.
        ManageGroup.arrFIRgroupData[GroupID] = new tag_fir_data(Input_DSP, Output_DSP);
    }

    /// <summary>
    /// 그룹 이름을 설정합니다.
    /// </summary>
    /// <param name="GroupName">설정할 그룹 이름</param>
    public void SetGroupName(string GroupName)
    {
        ManageGroup.arrGroupDevice[GroupID].Name = GroupName;
        // Signals the rename to anything that watches RESupdate.
        RESupdate++;
    }

    /// <summary>
    /// 그룹 상세 정보를 설정합니다.
    /// </summary>
    /// <param name="detail">설정할 상세 정보</param>
    public void SetGroupDetail(string detail)
    {
        ManageGroup.arrGroupDevice[GroupID].Detail = detail;
        RESupdate++;
    }

    /// <summary>
    /// 멤버가 없을 때 그룹 모델을 설정합니다.
    /// </summary>
    /// <param name="modelID">모델 ID</param>
    /// <returns>모델 설정 성공 여부</returns>
    public bool SetGroupModel(int modelID)
    {
        // Goes through the MemberCount property, which may rebuild the member lists first. A model
        // change is refused once any device is still found in the group.
        if (MemberCount == 0)
        {
            // Only ModelData is replaced. Parameter and the channel arrays built by CreateGroup
            // keep their old sizes and values until CreateGroup runs again.
            ManageGroup.arrGroupDevice[GroupID].ModelData = DSPdata.GETmodelData(modelID);
            RESupdate++;
            return true;
        }

        return false;
    }

    /// <summary>
    /// 그룹을 삭제합니다.
    /// <para>
    /// 그룹 0은 삭제할 수 없으며, 삭제되면 해당 그룹의 멤버는 그룹 0으로 옮겨집니다.
    /// 또한 해당 그룹에 속한 장비는 그룹 0으로 설정됩니다.
    /// </para>
    /// </summary>
    public void DeleteGroup()
    {
        // Group 0 is the fallback group and negative IDs are unset, so both are ignored.
        if (GroupID < 1)
        {
            return;
        }

        // Keeps the member getters from rebuilding during the move. The loop below reads the
        // record's MemberCount field directly.
        MemberDataRDY = true;

        // New entries are appended after group 0's existing members. For example, if group 0 has 3
        // members and this group has 2, they land in slots 3 and 4 and the count becomes 5.
        int i = ManageGroup.arrGroupDevice[0].MemberCount;
        int j = 0;

        //	멤버 정보 보존
        while (j < ManageGroup.arrGroupDevice[GroupID].MemberCount)
        {
            // The count is updated before each copy, so it already includes the slot being
            // written.
            ManageGroup.arrGroupDevice[0].MemberCount = (ushort)(i + 1);
            // Only the MAC and id move. Other member fields in group 0's slot keep whatever was
            // there before.
            ManageGroup.arrGroupDevice[0].MemberData[i].MACstring = ManageGroup.arrGroupDevice[GroupID].MemberData[j].MACstring;
            ManageGroup.arrGroupDevice[0].MemberData[i].id        = ManageGroup.arrGroupDevice[GroupID].MemberData[j].id;

            j++;
            i++;
        }

        ManageGroup.arrGroupDevice[GroupID].Status      = GROUP_STATUS.DELETED;
        // The member count is cleared after the copy, because the copy loop reads it as its bound.
        ManageGroup.arrGroupDevice[GroupID].MemberCount = 0;

        //	해당 그룹이 속한 장비 전부 그룹 0으로 이동
        for (int i2 = 0; i2 < DSPdata.devCount; i2++)
        {
            // Matches devices by their own Parameter.GroupID rather than by this group's member
            // list. Devices that were never listed still get moved.
            if (DSPdata.arrDevice[i2].Parameter.GroupID == GroupID)
            {
                DSPdata.arrDevice[i2].Parameter.GroupID = 0;
                // Each moved device is sent its updated detail over UDP, so it learns about the
                // change to group 0.
                ConnDSP.sendUDP(DSPdata.arrDevice[i2].devIPstring, DataStruct.MsgType.SET_DEVICE_DETAIL, DSPdata.arrDevice[i2].DeviceDetail,
                                false);
            }
        }
    }

    /// <summary>
    /// 멤버 정보를 그룹 멤버 정보로 가져옵니다
    /// </summary>
    /// <param name="memberData">가져올 멤버 정보</param>
    public void ImportMember(tag_Member [] memberData)
    {
        // Copies exactly 255 entries, so memberData must have at least 255 elements and MemberData
        // must already exist from CreateGroup.
        for (int i = 0; i < 255; i++)
        {
            ManageGroup.arrGroupDevice[GroupID].MemberData[i] = memberData[i];
        }
    }

    public void ImportInputData(DataStruct.tag_new_input[] inputData, int chNum) { }

    public void ImportOutputData(DataStruct.tag_new_output[] outputData, int chNum) { }

    public void ImportInputGEQData(DataStruct.tag_geq[] eqData, int chNum) { }

    public void ImportOutputGEQData(DataStruct.tag_geq[] eqData, int chNum) { }

    public void ImportInputDynamic(DataStruct.tag_dynamic_exp[] dynData, int chNum) { }

    public void ImportOutputDynamicRMS(DataStruct.tag_dynamic_exp[] dynData, int chNum) { }

    public void ImportOutputDynamicPEAK(DataStruct.tag_dynamic_exp[] dynData, int chNum) { }

    public void ImportInputFIRData(kStruct.tag_NEW_fir[] firData, int chNum) { }

    public void ImportOutputFIRData(kStruct.tag_NEW_fir[] firData, int chNum) { }

    public void ImportInputPortAnalog(DataStruct.tag_port[] portData, int chNum) { }

    public void ImportOutputPortAnalog(DataStruct.tag_port[] portData, int chNum) { }

    public void ImportInputPortDigital(DataStruct.tag_port[] portData, int chNum) { }

    public void ImportOutputPortDigital(DataStruct.tag_port[] portData, int chNum) { }

    // ===========================================
    //  멤버 정보 처리
    // ===========================================
    /// <summary>
    /// 다음 조회 때 멤버 정보를 다시 갱신하도록 표시합니다
    /// </summary>
    public void GroupMemberReset()
    {
        // Nothing is rebuilt here. The next read of MemberCount, MemberID or MemberIP performs the
        // rebuild.
        MemberDataRDY = false;
    }

    /// <summary>
    /// 그룹 멤버 업데이트
    /// </summary>
    public void GroupMemberUpdate()
    {
        List<int> id = new();
        List<string> ipString = new();
        _MemberCount = 0;

        // With an unset group the lists become empty and ready. RESupdate is bumped directly here,
        // because the normal path bumps it through RESgroupMemberChange.
        if (GroupID < 0)
        {
            _MemberID = new int[0];
            _MemberIP = new string[0];
            MemberDataRDY = true;
            RESupdate++;
            return;
        }

        for (int i = 0; i < ManageGroup.arrGroupDevice[GroupID].MemberCount; i++)
        {
            string member = ManageGroup.arrGroupDevice[GroupID].MemberData[i].MACstring;

            for (int GIndex = 0; GIndex < DSPdata.devCount; GIndex++)
            {
                // A member is counted only if a device has its MAC and that device still reports
                // this group. Stale entries are dropped.
                if (!(DSPdata.arrDevice[GIndex].devMACstring == member) ||
                    DSPdata.arrDevice[GIndex].Parameter.GroupID != GroupID)
                {
                    continue;
                }

                id.Add(GIndex);
                ipString.Add(DSPdata.arrDevice[GIndex].devIPstring);
                _MemberCount++;
                // Only the first matching device is taken for each listed MAC.
                break;

            }
        }

        // Fresh arrays are created on each rebuild, so arrays returned earlier keep the old
        // contents.
        _MemberID     = [.. id];
        _MemberIP     = [.. ipString];
        MemberDataRDY = true;
        // Through the setter this also increments RESupdate.
        RESgroupMemberChange++;
    }

    /// <summary>
    /// 멤버 정보가 준비되지 않았다면 갱신한 뒤 멤버 수를 반환합니다
    /// </summary>
    public int MemberCount
    {
        get
        {
            if (!MemberDataRDY)
            {
                GroupMemberUpdate();
            }

            return _MemberCount;
        }
    }

    /// <summary>
    /// 그룹에 속한 멤버 ID 배열을 반환하는 프로퍼티입니다.
    /// <para>
    /// 멤버 정보가 준비되지 않았다면 먼저 멤버 정보를 갱신합니다.
    /// </para>
    /// </summary>
    /// <value>이 그룹에 속한 멤버의 ID</value>
    public int[] MemberID
    {
        get
        {
            if (!MemberDataRDY)
            {
                GroupMemberUpdate();
            }

            return _MemberID;
        }
    }

    /// <summary>
    /// 멤버 정보가 준비되지 않았다면 갱신한 뒤 멤버 IP 배열을 반환합니다.
    /// </summary>
    /// <value>이 그룹에 속한 멤버의 IP</value>
    public string[] MemberIP
    {
        get
        {
            if (!MemberDataRDY)
            {
                GroupMemberUpdate();
            }

            return _MemberIP;
        }
    }

    /// <summary>
    /// 임시 멤버 정보 구조체
    /// </summary>
    private struct tmpMember
    {
        public int    devID;     // 장비ID
        public string ipString;  // IP정보
        public bool   dataRDY;    // 데이터 준비 여부

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="n">장비 ID</param>
        public tmpMember(int n)
        {
            devID     = n;
            dataRDY   = false;
            ipString = "";
        }
    }
}
