/*
 * Declares what a control container offers: its parent and base interface manager, adding,
 * removing and reparenting children, enumerating them, optionally highest z first, and z
 * reordering.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameLib {
	public interface IControlContainer {
		IControlContainer GetParent();
		InterfaceManager GetBaseIFace();
		void Add(IBaseControl ctl);
		void Remove(IBaseControl ctl);
		IEnumerable<IBaseControl> Children(bool highZFirst=false);
		void ChangeParent(IControlContainer parent);

		void SortZ();
		void MoveChildToFront(IBaseControl ctl);
		void MoveChildToBack(IBaseControl ctl);
	}
}
