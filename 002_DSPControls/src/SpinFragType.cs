/// <summary>
/// Members are numbered by declaration order, EQ_QV 0 through HA_Gain 7; inserting or reordering
/// members changes any stored numbers.
/// </summary>
public enum SpinFragType
{
    /// <summary>
    /// EQ_QV
    /// </summary>
    EQ_QV, 
    /// <summary>
    /// EQ_Gain
    /// </summary>
    EQ_Gain, 
    /// <summary>
    /// EQ_频率
    /// </summary>
    EQ_Freq,
    /// <summary>
    /// 延时 毫秒
    /// </summary>
    Delay_Ms, 
    /// <summary>
    /// 延时 米
    /// </summary>
    Delay_Meter, 
    /// <summary>
    /// 延时 英尺
    /// </summary>
    Delay_Feet, 
    /// <summary>
    /// 其他类型
    /// </summary>
    OtherType,
    /// <summary>
    /// Hybrid类型增益
    /// </summary>
    HA_Gain


}
