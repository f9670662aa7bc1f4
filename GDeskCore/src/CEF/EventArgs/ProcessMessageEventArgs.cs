using Newtonsoft.Json.Linq;

namespace G.DeskCore.CEF.EventArgs
{
    /// <summary>
    /// Pairs a process message name with its arguments as a JSON object.
    /// </summary>
    public class ProcessMessageEventArgs : System.EventArgs
    {
        public ProcessMessageEventArgs(string message, JObject args)
        {
            Message = message;
            Args = args;
        }

        public string Message { get; private set; }
        public JObject Args { get; private set; }
    }

    /// <summary>
    /// Loading state and back/forward availability at the moment of the change.
    /// </summary>
    public class LoadingStateChangedEventArgs : System.EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading, bool canGoBack, bool canGoForward)
        {
            IsLoading = isLoading;
            CanGoBack = canGoBack;
            CanGoForward = canGoForward;
        }

        public bool IsLoading { get; private set; }
        public bool CanGoBack { get; private set; }
        public bool CanGoForward { get; private set; }
    }

    /// <summary>
    /// Holds only the target URL of a popup that is about to open.
    /// </summary>
    public class BeforePopupEventArgs : System.EventArgs
    {
        public BeforePopupEventArgs(string targetUrl)
        {
            TargetUrl = targetUrl;
        }

        public string TargetUrl { get; private set; }
    }
}
