/*
 * Restricts a text entry to numbers. The set of allowed characters is built in Initialize from
 * IntegerOnly and Minimum. Validation parses the text and checks it against Minimum and Maximum.
 * GetFloat and GetInt read the value back by parsing the current text each time.
 */
#region Using Directives

using System;
using System.Collections.Generic;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

#endregion


namespace GameLib
{
	public class CNumberEntry : CTextEntry
	{
		public bool IntegerOnly = false;

		public float Minimum = float.MinValue;
		public float Maximum = float.MaxValue;


		public CNumberEntry(IControlContainer iface, ScaledFont font, float number=0) : base(iface, font, ""+number)
		{
			SelectAllOnClick = true;
		}


		public override void Initialize()
		{
			FilterAvailableCharacters = CTextEntry.NUMBERS;
			
			// Only the current culture's decimal mark is allowed, matching float.TryParse.
			if (!IntegerOnly)
				FilterAvailableCharacters += System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

			// A minus sign can only be typed when negative values are in range. Minimum and
			// IntegerOnly must be set before Initialize, because the filter is built here.
			if (Minimum < 0)
				FilterAvailableCharacters += "-";
			
			base.Initialize();
		}


		public void SetNumber(float val)
		{
			SetText(val.ToString());
		}


		public float GetFloat()
		{
			float val;
			if (float.TryParse(_text, out val))
				return val;

			throw new Exception("Not a number");
		}


		/// <summary>
		/// A null defVal makes text that does not parse throw instead of falling back. For example,
		/// text "3.5" with the default returns 0, because int.TryParse rejects the decimal mark.
		/// </summary>
		public int GetInt(int? defVal=0)
		{
			int val;
			if (int.TryParse(_text, out val))
				return val;

			if (defVal != null)
				return (int)defVal;

			throw new Exception("Not a number");
		}


		public override FormManager.eValidStatus IsValid(out List<ValidationError> errors)
		{
			// A non-Valid result from the base hook is returned as is, so the number and range
			// checks below only run on text that passed the hook.
			FormManager.eValidStatus rval = base.IsValid(out errors);
			if (rval != FormManager.eValidStatus.Valid)
				return rval;

			errors = new List<ValidationError>();

			if (IntegerOnly)
			{
				int ignore = 0;
				if (!int.TryParse(_text, out ignore))
					errors.Add(new ValidationError(this, "Must be an integer", "", false));
			}

			float number;
			if (!float.TryParse(_text, out number))
			{
				errors.Add(new ValidationError(this, "Must be a number", "", false));
			}
			else
			{
				if (number < Minimum)
					errors.Add(new ValidationError(this, "Number cannot be less than " + Minimum, "", true));
				if (number > Maximum)
					errors.Add(new ValidationError(this, "Number cannot be greater than " + Maximum, "", true));
			}

			if (errors.Count > 0)
				return FormManager.eValidStatus.Error;

			return FormManager.eValidStatus.Valid;
		}
	}
}
