/*
 * Declares clipboard handling for a control: paste receives the incoming text, while copy and cut
 * return the text to put on the clipboard.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameLib
{
	public interface IHandleClipboard
	{
		void PasteFromClipboard(string text);
		String CopyToClipboard();
		String CutToClipboard();
	}
}
