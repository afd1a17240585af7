using System;

namespace Agilent.BasebandStudio.N5103.Link
{
    /// <summary>
    /// The link module's controller. TMController keeps it and calls none of it.
    /// </summary>
    public class LinkController
    {
    }

    /// <summary>
    /// Raised by the C&amp;M receive module when its receive starts or stops.
    /// </summary>
    public class CAndMReceiveActiveChangedEventArgs : System.EventArgs
    {
        private bool _active;

        public CAndMReceiveActiveChangedEventArgs(bool active)
        {
            _active = active;
        }

        public bool IsActive()
        {
            return _active;
        }
    }
}
