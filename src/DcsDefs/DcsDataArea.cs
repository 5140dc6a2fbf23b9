/*
 * Groups a list of DcsVariable entries with a 16-bit address, an integer value and a string value,
 * all held in public fields.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AaoDcsBridge.DcsDefs
{
	public class DcsDataArea
	{
		public Int16 address;
		public int iValue;
		public string sValue;
        public List<DcsVariable> variables = new List<DcsVariable>();

        public void UpdateChildren()
		{

		}
	}
}
