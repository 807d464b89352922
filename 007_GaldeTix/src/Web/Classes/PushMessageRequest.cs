/*
 * Describes a push message: target devices as one string, alert and description text, an optional
 * expiration and a string map, beside the inherited SecureKey and AppID.
 */
using System;
using System.Collections.Generic;

namespace GaldeTix.Web.Classes
{
    class PushMessageRequest : BaseRequest
    {
        private string _Devices;

        public string Devices
        {
            get { return _Devices; }
            set { _Devices = value; }
        }

        private string _Alert;

        public string Alert
        {
            get { return _Alert; }
            set { _Alert = value; }
        }

        private string _Description;

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        /// <summary>
        /// Nullable, so an unset expiration serializes as JSON null rather than as a default date.
        /// </summary>
        private DateTime? _Expiration;

        public DateTime? Expiration
        {
            get { return _Expiration; }
            set { _Expiration = value; }
        }

        /// <summary>
        /// Serialized as a JSON object with one property per key.
        /// </summary>
        private Dictionary<string, string> _Notification;

        public Dictionary<string, string> Notification
        {
            get { return _Notification; }
            set { _Notification = value; }
        }
    }
}
