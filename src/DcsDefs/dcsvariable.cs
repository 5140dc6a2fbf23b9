/*
 * One output from the definitions; it reads its current value on demand from the shared
 * SimVarCache.DcsState buffer that the UDP client fills, masking and shifting integers and reading
 * strings as ASCII.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace AaoDcsBridge.DcsDefs
{
	public class DcsVariable : IComparable<DcsVariable>
	{
		public string varname;

		public string description;

		public UInt16 address;

		public UInt16 mask;

		public UInt16 shift;

		public int maxValue;

		public bool isString;

		public int strLen;

		public int IntValue
		{
			get
			{
				// Reads two bytes at address, masks, then shifts: stored 0x1234 with mask 0x0F00
				// and shift 8 gives 2.
				return (BitConverter.ToUInt16(SimVarCache.DcsState, this.address) & this.mask) >> shift;
			}
		}

		public string StringValue
		{
			get
			{
				Byte[] sBytes = new Byte[this.strLen];
				for (int k = 0; k < this.strLen; k++)
				{
					sBytes[k] = SimVarCache.DcsState[this.address + k];
					// Stops at the first zero byte; leftover zeros are stripped after decoding.
					if (sBytes[k] == 0)
					{
						break;
					}
				}

				return System.Text.Encoding.ASCII.GetString(sBytes).Replace("\0", String.Empty);
			}
		}

		public int CompareTo(DcsVariable other)
		{
			return this.varname.CompareTo(other.varname);
		}

		public override string ToString()
		{
			return this.varname + " | " + this.description + (this.maxValue > 0 ? (" (0 - " + this.maxValue + ")") : "") + (this.isString ? "(String[" + this.strLen + "])" : "");
		}
	}
}
