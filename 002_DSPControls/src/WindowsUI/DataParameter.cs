namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// EQ parameter holder of the EQ windows; nothing reads it yet.
    /// </summary>
    public class DataParameter
    {
    }
}
