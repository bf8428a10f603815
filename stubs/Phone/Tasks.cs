// Stands in for Microsoft.Phone.Tasks (Windows Phone 7): MarketplaceDetailTask and
// EmailComposeTask, which hand over to the phone's marketplace and e-mail apps. Neither app
// exists here, so Show does nothing visible.
using System;

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications
    }

    public class MarketplaceDetailTask
    {
        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
        }
    }

    public class EmailComposeTask
    {
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
        }
    }
}
