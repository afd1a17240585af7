/*
 * Keeps the rows of the status pane. Each Status has a fixed category, name and description and a
 * changeable value, and StatusMonitorModel lists the rows in the order they were added. A caller
 * adds a status once, keeps its ID, and later changes the shown value through UpdateStatus by that
 * ID.
 */
using System;
using System.Collections;

namespace Agilent.BasebandStudio.N5103.CommonUtilities
{
    #region  Status
    public class Status
    {
        /// <summary>
        /// Shared by every Status in the process, so IDs run 1, 2, 3 across all monitors rather
        /// than per monitor.
        /// </summary>
        private static int _lastID = 0;

        private string _id;
        private string _category;
        private string _name;
        private string _description;
        private string _value;

        public Status(string category, string name, string description, string value)
        {
            _id = Convert.ToString(++_lastID);
            _category = category;
            _name = name;
            _description = description;
            _value = value;
        }

        public string getID()
        {
            return _id;
        }

        public string Category
        {
            get { return _category; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
    #endregion  Status

    #region  StatusMonitorModel
    /// <summary>
    /// The status pane's model: its statuses in the order added.
    /// </summary>
    public class StatusMonitorModel
    {
        private ArrayList _statuses = new ArrayList();

        public ArrayList Statuses
        {
            get { return _statuses; }
        }

        public void AddStatus(Status s)
        {
            _statuses.Add(s);
        }

        /// <summary>
        /// Compares IDs as strings and sets the value on every status that matches; an unknown ID
        /// changes nothing and raises no error.
        /// </summary>
        public void UpdateStatus(string id, string value)
        {
            foreach (Status s in _statuses)
            {
                if (s.getID() == id)
                {
                    s.Value = value;
                }
            }
        }
    }
    #endregion  StatusMonitorModel
}
