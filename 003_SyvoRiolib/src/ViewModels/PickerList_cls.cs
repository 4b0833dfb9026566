/*
 * Simple holder pairing a byte ID and name with an enabled flag.
 */
namespace SyvoRio.lib.ViewModels
{
    public class PickerList_cls
    {
        public byte ID { get; set; }
        public string Name { get; set; }
        public bool Enable { get; set; }
    }
}
