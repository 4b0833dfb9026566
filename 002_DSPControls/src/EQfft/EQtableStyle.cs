namespace DSP.Controls.EQfft;

/// <summary>
/// Grid size of the EQ drawing: Mini, Normal and Medium have their own frequency tables, the
/// others use the full one.
/// </summary>
public enum EQtableStyle
{
    Mini,
    Normal,
    Medium,
    Large,
    Big,
}

/// <summary>
/// EQ line being edited when the drawer shows two.
/// </summary>
public enum FFT_LINE
{
    Left,
    Right,
}
