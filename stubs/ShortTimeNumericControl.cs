// Stands in for the property grid control library, which is outside this module: only the
// members that TMController calls.
using System;
using System.Windows.Forms;

namespace Agilent.BasebandStudio.PropertyGridLibrary
{
    /// <summary>
    /// Shows a time in seconds in the largest of s, ms, us, ns and ps that makes it at least 1,
    /// with Precision decimal places.
    /// </summary>
    public class ShortTimeNumericControl : Control
    {
        private static readonly string[] _units = { "s", "ms", "us", "ns", "ps" };

        private int     _precision = 0;
        private decimal _value = 0;

        public int Precision
        {
            get { return _precision; }
            set { _precision = value; }
        }

        public decimal Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override string Text
        {
            get
            {
                decimal shown = _value;
                int unit = 0;
                while (shown != 0 && Math.Abs(shown) < 1 && unit < _units.Length - 1)
                {
                    shown *= 1000;
                    unit++;
                }
                return shown.ToString("F" + _precision) + " " + _units[unit];
            }
        }
    }
}
