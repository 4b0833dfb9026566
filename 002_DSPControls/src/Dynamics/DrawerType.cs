namespace DSP.Controls.Dynamics
{
    /// <summary>
    /// 动态图提供的方式
    /// </summary>
    public enum DrawerType
    {
        /// <summary>
        /// 等效比1:1
        /// </summary>
        Comp0DB,
        /// <summary>
        /// 等效比1:3
        /// </summary>
        Comp18DB,
        /// <summary>
        /// 等效比1:5
        /// </summary>
        Comp24DB,
        /// <summary>
        /// 噪声门 -90dB 到 0dB
        /// </summary>
        Noise0dB
    }
}
