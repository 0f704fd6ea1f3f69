/*
 * Provides a non-generic CFlipView whose type argument is IBaseControl.
 */
namespace GameLib
{
	public class CFlipView : CFlipView<IBaseControl>
	{
		public CFlipView(IControlContainer iface) : base(iface)
		{
		}
	}
}
