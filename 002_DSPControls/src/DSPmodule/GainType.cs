namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// Which gain a GainSlider drives: GAIN, INPUT_GAIN or OUTPUT_GAIN.
    /// </summary>
    public enum GainType
    {
        Normal,
        Input,
        Output,
    }
}
