/*
 * Carries the outcome of one network action. It holds the numeric response code and an optional
 * parsed Response payload with an ok flag and an error code. It also holds the version and
 * download URL of a newer client when the server reports one. ActionTask fills the code and the
 * client fields after a reply, and each action's ResponseCallback fills responses.
 */
using UnityEngine;

namespace Net
{
    /// <summary>
    /// アクション結果
    /// </summary>
    public class ActionResult
    {
        public int responseCode;
        /// <summary>
        /// Stays null unless an action's ResponseCallback assigns it, so readers must check for
        /// null, as ActionTask.IsError does.
        /// </summary>
        public Response responses;
        public class Response
        {
            bool _is_ok;
            /// <summary>
            /// Starts at is_ok, so a Response whose code is never set reports no error.
            /// </summary>
            NetErrorCode.ErrorCode _error_code = NetErrorCode.ErrorCode.is_ok;

            public bool is_ok
            {
                get { return _is_ok; }
                set { _is_ok = value; }
            }

            public NetErrorCode.ErrorCode error_code
            {
                get { return _error_code; }
                set { _error_code = value; }
            }
        }
        private string new_client_version = string.Empty;
        private string new_client_url = string.Empty;

        public ActionResult()
        {
        }

        public bool success
        {
            get
            {
                // Any 2xx code counts: 204 gives true, while 199, 300 and the default 0 give
                // false.
                return (responseCode >= 200) && (responseCode < 300);
            }
        }
        public bool hasNewClient
        {
            get
            {
                // Only a non-empty version marks a new client; the URL is not checked.
                return !string.IsNullOrEmpty(new_client_version);
            }
        }
        public string newClientVersion
        {
            get
            {
                return new_client_version;
            }
            set
            {
                new_client_version = value;
            }
        }
        public string newClientUrl
        {
            get
            {
                return new_client_url;
            }
            set
            {
                new_client_url = value;
            }
        }
    }
}
