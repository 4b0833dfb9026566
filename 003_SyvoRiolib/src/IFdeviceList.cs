/*
 * Holds a device's model, name, IP and status as settable strings.
 */
namespace SyvoRio.lib
{
    public class IFdeviceList
	{

		public string devModel
		{
			get; set;
		}
		public string devName
		{
			get; set;
		}
		public string devIP
		{
			get; set;
		}
		public string devStatus
		{
			get; set;
		}
	}
}
