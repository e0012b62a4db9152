// Stand-in for the Facebook client library, which is not served here. The social service cannot
// be reached from this machine, so every call ends in an error saying so; only the members the
// program calls are here.
using System;
using System.ComponentModel;
using System.Threading;

namespace Facebook
{
    public class FacebookClient
    {
        private readonly string accessToken;

        public FacebookClient(string accessToken)
        {
            this.accessToken = accessToken;
        }

        public event EventHandler<FacebookApiEventArgs> PostCompleted;

        /// <summary>
        /// Returns at once; PostCompleted is raised afterwards, on the caller's synchronization
        /// context when it has one, with Error set.
        /// </summary>
        public void PostAsync(string path, object parameters)
        {
            FacebookApiEventArgs args = new FacebookApiEventArgs(Unreachable(path), false, null, null);
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(delegate { OnPostCompleted(args); }, null);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(delegate { OnPostCompleted(args); });
            }
        }

        /// <summary>
        /// The read the program makes by name after a post; it fails like every other call.
        /// </summary>
        public object Get(string path, object parameters)
        {
            throw Unreachable(path);
        }

        private void OnPostCompleted(FacebookApiEventArgs args)
        {
            EventHandler<FacebookApiEventArgs> handler = PostCompleted;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private Exception Unreachable(string path)
        {
            string reason = string.IsNullOrEmpty(accessToken) ? " (no access token is set)" : "";
            return new InvalidOperationException("The Facebook service cannot be reached from this computer: " + path + reason);
        }
    }

    public class FacebookApiEventArgs : AsyncCompletedEventArgs
    {
        private readonly object result;

        public FacebookApiEventArgs(Exception error, bool cancelled, object userState, object result)
            : base(error, cancelled, userState)
        {
            this.result = result;
        }

        public object GetResultData()
        {
            RaiseExceptionIfNecessary();
            return result;
        }
    }

    public class FacebookMediaObject
    {
        private byte[] value;

        public string ContentType { get; set; }

        public string FileName { get; set; }

        public FacebookMediaObject SetValue(byte[] value)
        {
            this.value = value;
            return this;
        }
    }
}
