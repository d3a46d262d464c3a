/*
 * Fetches a notification XML file from the configured server and shows its text in a dialog when
 * the app version falls within the range given for the Mobile platform.
 * DisplayTestFlowNotificationMessage drives a synchronous chain: GetXmlDocument downloads and
 * parses the file, and GetPlatformSpecificNotificationDetails finds the Mobile node under the
 * first TestSets element. GetNodificationDetails reads the from/to attributes and NotificationText
 * child of a Version node, and GetNotificationText checks the range. Any download or parse failure
 * means no dialog.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Xamarin.Essentials;

namespace Ralsanex.TestFlowNGMobile.App.Services
{
    public class TestFlowNotificationService
    {
        const string FROM = "from";
        const string TO = "to";
        const string NOTIFICATION_TEXT = "NotificationText";
        const string TESTSETS = "TestSets";
        const string VERSION = "Version";
        const string MOBILE = "Mobile";

        private readonly ServerConfigurationService serverConfigService;
        private readonly TestFlowDialogService dialogService;
        /// <summary>
        /// Set around the dialog call, so a call made while it is true shows nothing.
        /// </summary>
        private bool messageDisplayed;
        
        /// <summary>
        /// Holds the parsed version range and text of one Version node; members stay null when the
        /// node lacks them.
        /// </summary>
        private class NotificationDetails
        {
            internal Version FromVersion { get; set; }
            internal Version ToVersion { get; set; }
            internal string NotificationText { get; set; }
        }

        public TestFlowNotificationService(ServerConfigurationService serverConfigService, TestFlowDialogService dialogService)
        {
            this.serverConfigService = serverConfigService;
            this.dialogService = dialogService;
        }

        public void DisplayTestFlowNotificationMessage()
        {
            // The server is contacted again on every call, blocking the calling thread.
            string notificationText = GetTestFlowNotificationMessage(AppInfo.Version);
            if (!string.IsNullOrEmpty(notificationText) && !messageDisplayed)
            {
                messageDisplayed = true;
                DisplayNotification(notificationText);
                messageDisplayed = false;
            }
        }

        /// <summary>
        /// Takes the server-notification dialog definition and replaces only its message with the
        /// server text.
        /// </summary>
        private void DisplayNotification(string notificationText)
        {
            var dialogInfo = dialogService.GetDialogInfo(DialogMessage.NotificationFromServer);
            dialogInfo.Message = notificationText;

            dialogService.ShowDialog(dialogInfo);
        }

        private string GetTestFlowNotificationMessage(Version productVersion)
        {
            string notificationText = string.Empty;
            var notificationXmlDocument = GetXmlDocument(serverConfigService);
            if (notificationXmlDocument != null)
            {
                XmlNodeList testSets = notificationXmlDocument.GetElementsByTagName(TESTSETS);
                notificationText = GetNotificationText(productVersion, MOBILE, testSets);
                
                notificationXmlDocument = null;
            }
            return notificationText;
        }

        private string GetNotificationText(Version productVersion, string platform, XmlNodeList testSets)
        {
            string notificationText = string.Empty;
            // The platform argument is replaced with MOBILE, so only the Mobile node is looked up.
            platform = MOBILE;

            var platformSpecificNotificationVersionDetails = GetPlatformSpecificNotificationDetails(testSets, platform);
            if (platformSpecificNotificationVersionDetails != null)
            {
                // Only Major and Minor take part, so app version 3.4.7 is compared as 3.4.
                Version currentOsVersion = new Version(productVersion.Major, productVersion.Minor);
                // The range is inclusive: with from 3.0 and to 3.4, versions 3.0, 3.2 and 3.4
                // match, while 2.9 and 3.5 do not.
                if (currentOsVersion.CompareTo(platformSpecificNotificationVersionDetails.FromVersion) > 0 &&
                    currentOsVersion.CompareTo(platformSpecificNotificationVersionDetails.ToVersion) < 0 ||
                    (currentOsVersion.CompareTo(platformSpecificNotificationVersionDetails.FromVersion) == 0 ||
                    currentOsVersion.CompareTo(platformSpecificNotificationVersionDetails.ToVersion) == 0))
                {
                    notificationText = platformSpecificNotificationVersionDetails.NotificationText;
                }
            }
            return notificationText;
        }

        private static XmlDocument GetXmlDocument(ServerConfigurationService serverConfigService)
        {
            XmlDocument notificationXmlDocument = null;

            string testFlowNotificationFile = serverConfigService.Current.TestFlowNotificationServer.Trim();

            try
            {
                var webRequest = WebRequest.Create(testFlowNotificationFile) as HttpWebRequest;
                if (webRequest != null)
                {
                    // Timeout is in milliseconds, so a request waits at most ten seconds for a
                    // response.
                    webRequest.Timeout = 10000;
                    // A response other than HTTP 200 leaves the result null.
                    if(webRequest.GetResponse() is HttpWebResponse webResponse && webResponse.StatusCode == HttpStatusCode.OK)
                    {
                        var xmlReader = new XmlTextReader(webResponse.GetResponseStream());
                        // With DTD processing prohibited and both resolvers null, a document
                        // containing a DTD fails to load, and no external resource is fetched
                        // while parsing.
                        xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                        xmlReader.XmlResolver = null;
                        notificationXmlDocument = new XmlDocument();
                        notificationXmlDocument.XmlResolver = null;
                        notificationXmlDocument.Load(xmlReader);
                    }
                }
            }
            catch (Exception)
            {
                // TestFlow notification cannot be set ... no notification file is available.
            }

            // Null stands for any failure, and the caller treats it as no notification.
            return notificationXmlDocument;
        }

        private static NotificationDetails GetPlatformSpecificNotificationDetails(XmlNodeList testSets, string platform)
        {
            NotificationDetails notificationDetails = null;

            if (testSets.Count > 0)
            {
                // Only the first TestSets element is read, and within it only the first child
                // named after the platform.
                var platformNodes = testSets[0].ChildNodes;
                foreach (XmlNode platformNode in platformNodes)
                {
                    if (platformNode != null && platformNode.Name == platform)
                    {
                        foreach (XmlNode versionNode in platformNode.ChildNodes)
                        {
                            // Each child overwrites the result, so the last child node decides. If
                            // that child isn't a Version element, the details come back with every
                            // member null, and GetNotificationText returns the empty string.
                            if (versionNode != null)
                                notificationDetails = GetNodificationDetails(versionNode);
                        }
                        break;
                    }
                }
            }
            return notificationDetails;
        }

        private static NotificationDetails GetNodificationDetails(XmlNode versionNode)
        {
            var result = new NotificationDetails();

            if (versionNode != null && versionNode.Name == VERSION)
            {
                foreach (XmlAttribute att in versionNode.Attributes)
                {
                    if (att.Name == FROM)
                    {
                        // An unparsable bound falls back to 1.0, so from="latest" becomes 1.0.
                        if (Version.TryParse(att.Value, out Version version))
                            result.FromVersion = new Version(att.Value);
                        else
                            result.FromVersion = new Version("1.0");
                    }
                    else if (att.Name == TO)
                    {
                        if (Version.TryParse(att.Value, out Version version))
                            result.ToVersion = new Version(att.Value);
                        else
                            result.ToVersion = new Version("1.0");
                    }
                }
                // If several NotificationText children exist, the text of the last one is kept.
                foreach (XmlNode childNode in versionNode.ChildNodes)
                {
                    if (childNode.Name == NOTIFICATION_TEXT)
                    {
                        result.NotificationText = childNode.InnerText;
                    }
                }
            }
            return result;
        }
    }
}
