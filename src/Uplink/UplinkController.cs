using System;

namespace Agilent.BasebandStudio.N5103.Uplink
{
    public class UplinkController
    {
        private bool _operatingState = false;

        /// <summary>
        /// True while an uplink capture runs.
        /// </summary>
        public bool OperatingState
        {
            get { return _operatingState; }
            set { _operatingState = value; }
        }
    }
}
