/*
 * Shares two notification delegates through a lazily created instance so code can attach and raise
 * push-status and parser-error handlers.
 */
using System;

namespace TELNETRA.ZENDELIA.API.Messaging
{
    public delegate void PushStatusEventHandler(object sender, EventArgs e);

    public delegate void ParserErrorEventHandler(object sender, EventArgs e);

    public class Events
    {
        public static Events Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new Events();
                }
                return mInstance;
            }
        }
        private static Events mInstance = null;
        public Events() { }
        /// <summary>
        /// Null until a handler is attached; callers invoking it must check first.
        /// </summary>
        public PushStatusEventHandler PushStatus;
        public ParserErrorEventHandler ParserError;
    }
}
