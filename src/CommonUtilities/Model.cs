using System;
using System.Xml.Serialization;

namespace Agilent.BasebandStudio.N5103.CommonUtilities
{
    public delegate void       ModelChangedHandler(object sender, ModelEventArgs e);

    public enum EventType
    {
        /// <summary>The whole model changed, as after Copy.</summary>
        Properties,
        /// <summary>A single parameter changed.</summary>
        Parameter
    }

    public class ModelEventArgs : System.EventArgs
    {
        private EventType _type;

        public ModelEventArgs(EventType type)
        {
            _type = type;
        }

        public EventType Type
        {
            get { return _type; }
        }
    }

    #region  Model
    public abstract class Model
    {
        private bool _isDirty = false;

        /// <summary>
        /// Raised by ModelHasChanged; views subscribe to it.
        /// </summary>
        public event ModelChangedHandler OnModelChanged;

        [XmlIgnore]
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        public abstract void Copy(Model m);

        /// <summary>
        /// A derived class cannot raise the event itself, so it calls this.
        /// </summary>
        protected void ModelHasChanged(object sender, ModelEventArgs e)
        {
            if (OnModelChanged != null)
            {
                OnModelChanged(sender, e);
            }
        }
    }
    #endregion  Model
}
