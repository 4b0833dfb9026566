/// <summary>
/// Lists three delay units, Delay_Ms, Delay_Meter and Delay_Feet, valued zero to two.
/// </summary>
public enum DelayTypeS
{
    Delay_Ms = 0,
    Delay_Meter = 1,
    Delay_Feet = 2,
}
