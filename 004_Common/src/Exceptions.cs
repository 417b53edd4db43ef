using System;

namespace Common
{
    /// <summary>
    /// Zum Entfernen der gelben Markierungen im Code. 
    /// Bringt aber bei Handlern leider Probleme (zum Teil compilerfehler, zum Teil zu viele Handler).
    /// </summary>
    public class DummyException : Exception
    {
        /// <summary>
        /// Takes no message, so the exception text is whatever the base Exception supplies by
        /// default.
        /// </summary>
        public DummyException() { }
    }

    /// <summary>
    /// Zum Programmieren von ToDO's etc. hier gibt es sicher die eine oder andere Stelle, die nicht benutzt wird,
    /// die solle dann auf diese Exception geworfen werden.
    /// </summary>
    public class ProgrammersExceptionDummyException : Exception
    {
        /// <summary>
        /// The fixed text names the 'using Exception = DummyException;' alias, so this is meant to
        /// surface while that alias is still active.
        /// </summary>
        public ProgrammersExceptionDummyException()
            : base("Hallo Programmierer. Sie haben vergessen 'using Exception = DummyException;' zu dektivieren") { }
    }

    public class ProgrammersException : Exception
    {

        public ProgrammersException(string aMessage) : base(aMessage) { }
        /// <summary>
        /// The text goes through string.Format, so literal braces in aMessage must be doubled or
        /// formatting throws FormatException.
        /// </summary>
        public ProgrammersException(string aMessage, params object[] args) : base(string.Format(aMessage, args)) { }
        public override string Message
        {
            // The prefix is added on every read of Message; the stored base message stays
            // unprefixed.
            get { return "ProgrammersException: " + base.Message; }
        }
    }

    public class InconsistenceException : Exception
    {
        public InconsistenceException(string aMessage) : base(aMessage) { }
        /// <summary>
        /// Same formatting rule as ProgrammersException: braces in aMessage must be escaped.
        /// </summary>
        public InconsistenceException(string aMessage, params object[] args) : base(string.Format(aMessage, args)) { }
        public override string Message {
            get {
                return "InconsistenceException: " + base.Message;
            }
        }

    }

}
