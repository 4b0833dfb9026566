global using msgResult = DSP.Controls.WindowsUI.ResultMessage;
global using mssResult = DSP.Controls.WindowsUI.ResultMessage;
global using returnValue = DSP.Controls.WindowsUI.ResultMessage;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// 要显示的提示样式
    /// </summary>
    public enum typeMessage : byte
    {
        /// <summary>
        /// 重置eq
        /// </summary>
        ResetEQ,
        /// <summary>
        /// 关联通道提示
        /// </summary>
        LinkChannel,
        /// <summary>
        /// wifi密码错误
        /// </summary>
        WifiPassError,
        /// <summary>
        /// 修改wifi密码
        /// </summary>
        WifiPassChange,
        /// <summary>
        /// 修改wifi名字
        /// </summary>
        WifiHostChange,
        /// <summary>
        /// 机型不对
        /// </summary>
        WrongModelType,
        /// <summary>
        /// 打开输入配置文件错误
        /// </summary>
        LoadInputFileError,
        /// <summary>
        /// 打开输出配置文件错误
        /// </summary>
        LoadOutputFileError,
        /// <summary>
        /// 续期／激活
        /// </summary>
        Login,
        /// <summary>
        /// 用户名或密码错误
        /// </summary>
        UsernamePasswordError,
        /// <summary>
        /// 没有客户端id，需要新建
        /// </summary>
        ClientIDerror,
        /// <summary>
        /// 自定义文本
        /// </summary>
        CustomMessage,
        /// <summary>
        /// 切换网卡
        /// </summary>
        ChangeNetworkInterface,

        /// <summary>
        /// 注册码本地注册成功
        /// </summary>
        RegisterCodeSuccess,
        /// <summary>
        /// 注册码本地注册成功
        /// </summary>
        RegisterCodeSuccesss,
        /// <summary>
        /// 撤销码注册成功
        /// </summary>
        RevokeCodeSuccess,
        /// <summary>
        /// 激活码已经被使用
        /// </summary>
        ErrorCodeInuse,
        /// <summary>
        /// 撤销码已经被使用,码不能用
        /// </summary>
        ErrorRevoke,
        /// <summary>
        /// 多机上线检测
        /// </summary>
        ErrorMultiPCdetect,
        /// <summary>
        /// 保存预设成功
        /// </summary>
        SavePresetSuccess,
        /// <summary>
        /// 读取预设文件成功
        /// </summary>
        LoadPresetSuccess,
        /// <summary>
        /// 读取预设文件失败，可能激活码不正确或者文件错误
        /// </summary>
        LoadPresetFail,
        /// <summary>
        /// 工厂重置
        /// </summary>
        FactoryReset,
        /// <summary>
        /// 工厂重置成功
        /// </summary>
        FactoryResetSuccess,

        /// <summary>
        /// 产品机型和固件文件型号不匹配
        /// </summary>
        WrongFirmwareType,
        /// <summary>
        /// 固件文件错误
        /// </summary>
        FirmwareFileError,
        /// <summary>
        /// 固件升级成功
        /// </summary>
        UpdateFirmwareSuccess,
        /// <summary>
        /// 固件升级失败
        /// </summary>
        UpdateFirmwareFail,
        /// <summary>
        /// 备份数据失败
        /// </summary>
        BackupDataFail,
        /// <summary>
        /// 幻像电源打开
        /// </summary>
        PhantomPowerON,

        /// <summary>
        /// 创建组
        /// </summary>
        JoinGroup,

        // Names the callers use for the messages above.
        resetEQ = ResetEQ,
        Reset = ResetEQ,
        LoadpresetSuccess = LoadPresetSuccess,
        Preset_Save = SavePresetSuccess,
        SET_PHANTOM = PhantomPowerON,
        inputPassword = Login,
        incorrectpassword = UsernamePasswordError,
        DspSendCurrentToGroup = JoinGroup,
        interfaceSetting = ChangeNetworkInterface,
        Error_nonMulti_pc = ErrorMultiPCdetect,
        DSP_WifiPassword = WifiPassChange,
        DSP_WifiAP = WifiHostChange,
        UnlockCodeUsed = ErrorCodeInuse,

        /// <summary>
        /// 设备重启
        /// </summary>
        DSP_Reboot = JoinGroup + 1,
        /// <summary>
        /// wifi密码少于8位
        /// </summary>
        DSP__CHKPassword,
        /// <summary>
        /// 设备密码正确
        /// </summary>
        PasswordCorrect,
        /// <summary>
        /// 设备密码错误
        /// </summary>
        PasswordFail,
        /// <summary>
        /// 进入升级模式失败，仍可继续升级
        /// </summary>
        BootModeFail,
        /// <summary>
        /// 无效固件
        /// </summary>
        InvaildFirmware,
        /// <summary>
        /// 固件与设备MAC不符
        /// </summary>
        InvaildFirmwareMAC,
        /// <summary>
        /// 固件版本过旧
        /// </summary>
        OldFirmware,
        /// <summary>
        /// 恢复数据失败
        /// </summary>
        RestoreFirmwareFail,
        /// <summary>
        /// 读取完成，需重启处理
        /// </summary>
        LoadcompleteProcessing_restart,
        /// <summary>
        /// 解锁码已解锁
        /// </summary>
        HardcodeUnlocked,
        /// <summary>
        /// 解锁码已激活
        /// </summary>
        HardcodeActivated,
        /// <summary>
        /// 解锁码错误
        /// </summary>
        HardcodeWrong,
        /// <summary>
        /// 解锁码已取消
        /// </summary>
        UnlockCodeCanceled
    }
    /// <summary>
    /// 结果信息
    /// </summary>
    public enum ResultMessage : byte
    {
        /// <summary>
        /// 是
        /// </summary>
        yes,
        /// <summary>
        /// 否
        /// </summary>
        no,
        /// <summary>
        /// ok
        /// </summary>
        ok,
        /// <summary>
        /// 取消
        /// </summary>
        cancel,

        /// <summary>
        /// 继续
        /// </summary>
        apply,
        /// <summary>
        /// AB通道的数据发送给BA
        /// </summary>
        sendAB,
        /// <summary>
        /// Ba通道的数据发送给AB
        /// </summary>
        sendBA,
        /// <summary>
        /// 提示幻象电源开关给
        /// </summary>
        H_yes,
        /// <summary>
        /// 提示确定
        /// </summary>
        H_ok,

        // Names the callers use: every confirmation is the Yes answer (0), Compact is Yes with Ctrl.
        Yes = yes,
        YES = yes,
        OK = yes,
        MBR_OK = yes,
        Compact = H_yes
    }
}
