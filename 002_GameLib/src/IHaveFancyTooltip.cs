/*
 * Declares a control that builds its tooltip as a flow document and flags when that tooltip must
 * be rebuilt.
 */
using Microsoft.Xna.Framework;

namespace GameLib {
	public interface IHaveFancyTooltip {
		FlowDocument GenerateTooltip();
		bool TooltipNeedsRegen { set; get; }
	}
}
