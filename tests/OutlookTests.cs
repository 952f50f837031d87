/*
 * Exercises the late-bound mail binding against an in-memory object tree built with
 * OutlookStandIn. One test builds a folder tree holding one mail with one attachment, wraps it in
 * LateBindingObject and reads it back through OutlookBindingNameSpace and its folders. It then
 * looks the folder and the mail up again by entry ID. A second test checks that a connector made
 * while no application is reachable raises no connection event.
 */
using System.IO;
using System.Linq;
using System.Text;
using Iveonik.Hubble;
using Xunit;

namespace Caltetec.Tests
{
    public class OutlookTests
    {
        [Fact]
        public void BindingReadsFoldersMailsAndAttachments()
        {
            // The object tree built below is reached only through the wrapper, so the marshal
            // lookup is expected to find no running application.
            Assert.Null(OutlookBindingApplication.GetAppThroughMarshal());

            OutlookStandIn.Application outlook = new OutlookStandIn.Application();
            OutlookStandIn.Folder inbox = outlook["MAPI"].AddFolder("Inbox");
            OutlookStandIn.MailItem mail = inbox.AddFolder("Projects").Items.Add(new OutlookStandIn.MailItem("Report", "The quarterly report is attached."));
            mail.Attachments.Add(new OutlookStandIn.Attachment("report.txt", Encoding.UTF8.GetBytes("sales grew")));

            OutlookBindingNameSpace mapi = new OutlookBindingNameSpace(new LateBindingObject(outlook));
            Assert.True(mapi.IsConnected);
            // The first Single is the Inbox made above, and the second is its only subfolder,
            // Projects.
            OutlookBindingFolder projects = mapi.RootFolders.Single().SubFolders.Single();
            OutlookBindingMailItem read = projects.GetMails().Single();
            Assert.Equal("Report", read.Subject);
            Assert.Equal("The quarterly report is attached.", read.Body);
            Assert.Equal(OlBodyFormat.olFormatPlain, read.BodyFormat);
            // Without the escapes, the expected path is Outlook: followed by three backslashes,
            // then Inbox\Projects\Report.msg.
            Assert.Equal("Outlook:\\\\\\Inbox\\Projects\\Report.msg", read.DisplayPath);

            OutlookBindingAttachment attachment = read.Attachments.Single();
            string saved = Path.Combine(CommonTests.TempDir(), attachment.FileName);
            attachment.SaveAsFile(saved);
            Assert.Equal("sales grew", File.ReadAllText(saved));

            Assert.Equal(projects.FolderFullPath, mapi.GetFolderFromID(projects.FolderEntryId).FolderFullPath);
            Assert.Equal("Report", mapi.GetItemFromID(read.EntryID).Subject);
            // An unknown ID is expected to give null rather than throw.
            Assert.Null(mapi.GetItemFromID("missing"));
        }

        [Fact]
        public void WithoutARunningOutlookTheConnectorStaysUnconnected()
        {
            AbstractHubbleConnector connector = new OutlookConnectorsCreator().CreateConnector("Outlook", "Outlook");
            bool connected = false;
            connector.DataProvider.StorageConnected += delegate { connected = true; };
            connector.DataProvider.StartWatchingForStorage();
            Assert.False(connected);
            Assert.Null(connector.PassiveExtractor);
        }
    }
}
