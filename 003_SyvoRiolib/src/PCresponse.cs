/*
 * Carries one ClientModeChange value, which starts at -1.
 */
namespace SyvoRio.lib
{
    public class PCresponse
    {
        public int ClientModeChange = -1;
    }
}
