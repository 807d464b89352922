/*
 * Holds one bucket's settings and status: its name, update mode, poll interval, next poll time and
 * a lazily created error list. Code in the assembly records errors with SetError, which logs a
 * warning and appends, empties them with ClearErrors, and raises the three events through the
 * Notify methods. Dump logs every recorded error between start and end markers.
 */
using System;
using System.Collections.Generic;

namespace SyreTor.Protocol.Protocol02
{
    public class BucketDefinition
    {
        /// <summary>
        /// Occurs when update is available for this bucket
        /// </summary>
        public event EventHandler UpdateAvailable;

        /// <summary>
        /// Occurs when [updated].
        /// </summary>
        public event EventHandler Updated;

        /// <summary>
        /// Occurs when [failed].
        /// </summary>
        public event EventHandler Failed;

        public enum UpdateMode
        {
            Auto,
            Manual,
            AutoCheck
        }
        private List<string> _errors;

        public List<string> Errors
        {
            get
            {
                // The list is created on first access, so reading Errors never returns null.
                _errors ??= new List<string>();
                return _errors;
            }
        }

        /// <summary>
        /// Checks the field rather than the property, so asking whether errors exist does not
        /// create an empty list.
        /// </summary>
        public bool HasErrors => _errors != null && _errors.Count > 0;

        internal void ClearErrors()
        {
            Errors.Clear();
        }

        internal void SetError(string error)
        {
            Logger.Warning(this,"Error: "+error);
            Errors.Add(error);
        }

        public string BucketName { get; set; }

        public UpdateMode Mode { get; set; }

        public int PollTime { get; set; }

        internal DateTime NextPoll { get; set; }


        internal void NotifyFailed()
        {
            // The null check skips raising the event when no handler is subscribed.
            if (Failed != null)
            {
                Failed(this, new EventArgs());
            }
        }

        internal void NotifyUpdateAvailable()
        {
            if (UpdateAvailable != null)
            {
                UpdateAvailable(this, new EventArgs());
            }
        }

        internal void NotifyUpdateDone()
        {
            if (Updated != null)
            {
                Updated(this, new EventArgs());
            }
        }

        public void Dump()
        {
            Logger.Info(this, "Error Dump === start ===");
            // Reading Errors creates the list if needed, so with no errors only the two marker
            // lines are logged.
            foreach (var error in Errors)
            {
                Logger.Info(this, error);
            }
            Logger.Info(this, "Error Dump === end ===");
        }
    }
}
