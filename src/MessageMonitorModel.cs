/*
 * Holds the message pane's entries. Each Message records who posted it, its text, a time supplied
 * by the caller and a type. MessageMonitorModel appends the messages to a list that readers index
 * or enumerate in posting order.
 */
using System;
using System.Collections;

namespace Agilent.BasebandStudio.N5103
{
    public enum MessageType
    {
        Info
    }

    #region  Message
    public class Message
    {
        private object      _source;
        private string      _text;
        private DateTime    _time;
        private MessageType _type;

        public Message(object source, string text, DateTime time, MessageType type)
        {
            _source = source;
            _text = text;
            _time = time;
            _type = type;
        }

        public object Source
        {
            get { return _source; }
        }

        public string Text
        {
            get { return _text; }
        }

        public DateTime Time
        {
            get { return _time; }
        }

        public MessageType Type
        {
            get { return _type; }
        }
    }
    #endregion  Message

    #region  MessageMonitorModel
    /// <summary>
    /// The message pane's model: the posted messages in the order posted.
    /// </summary>
    public class MessageMonitorModel
    {
        private ArrayList _messages = new ArrayList();

        public ArrayList Messages
        {
            get { return _messages; }
        }

        /// <summary>
        /// Appends without any checks, so a null or repeated message is stored as given and the
        /// list grows with every post.
        /// </summary>
        public void PostMessage(Message m)
        {
            _messages.Add(m);
        }
    }
    #endregion  MessageMonitorModel
}
