// Stands in for Microsoft.Phone.Tasks (Windows Phone 7): MarketplaceDetailTask and
// EmailComposeTask, which hand over to the phone's marketplace and e-mail apps. Neither app
// exists here: the marketplace task does nothing visible, and the e-mail task prints the mail,
// its subject line and then its body, to standard output instead of sending it.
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
            Console.WriteLine(Subject);
            Console.WriteLine(Body);
        }
    }
}
