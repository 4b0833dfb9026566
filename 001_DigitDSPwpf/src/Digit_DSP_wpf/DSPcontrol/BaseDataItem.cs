/*
 * Abstract base type; its protected constructor allows only derived classes to create instances.
 */
namespace Digit_DSP_wpf.DSPcontrol {
	public abstract class BaseDataItem  {
        protected BaseDataItem() { }

  	}
}
