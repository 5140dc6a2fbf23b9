/*
 * Describes one input control of an aircraft, and formats it as its name and description, plus a
 * 0-to-max range when max_value is positive.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AaoDcsBridge.DcsDefs
{
	public class DcsInput
	{
		public String varname;

		public String description;

		public int max_value;

		public String iinterface;

		public String argument;

		public override string ToString()
		{
			return varname + " " + description + (max_value > 0 ? " (0 - " + max_value + ")" : "");
		}
	}
}
