/*
 * Holds the three objects a module controller works with: its settings model and the status and
 * message pane models, each a plain settable reference that starts null. StatusMonitorModel is
 * virtual so a derived controller can act when a status pane is attached, and PostLoad is an empty
 * hook a derived controller can override.
 */
using System;

namespace Agilent.BasebandStudio.N5103.CommonUtilities
{
    #region  Controller
    public abstract class Controller
    {
        private Model               _controllerModel = null;
        private StatusMonitorModel  _statusMonitorModel = null;
        private MessageMonitorModel _messageMonitorModel = null;

        public Model ControllerModel
        {
            get { return _controllerModel; }
            set { _controllerModel = value; }
        }

        public virtual StatusMonitorModel StatusMonitorModel
        {
            get { return _statusMonitorModel; }
            set { _statusMonitorModel = value; }
        }

        public MessageMonitorModel MessageMonitorModel
        {
            get { return _messageMonitorModel; }
            set { _messageMonitorModel = value; }
        }

        /// <summary>
        /// Called after saved settings have been copied into the model.
        /// </summary>
        public virtual void PostLoad()
        {
        }
    }
    #endregion  Controller
}
