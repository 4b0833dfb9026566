/*
 * Holds pkt_unique, a deviceUpdate value starting at -1, and a private id that only the int
 * constructor sets.
 */
namespace SyvoRio.lib
{
	public class PCdevice
	{
		public int pkt_unique;
		private int PCid = -1;
		public int deviceUpdate = -1;

		public PCdevice()
        {
        }
        public PCdevice(int id)
        {
            PCid = id;
        }
    }
}
