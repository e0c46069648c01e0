/*
 * Builds a form of labelled fields stacked down the page. Each field pushes its value into the
 * shared Model from its change event, trimmed where it is text. The ticket and email handlers also
 * recheck whether Next may be enabled, through the View passed in. LoadPage runs the same check
 * when the page is shown, so coming back to it keeps the button in step with the stored values.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cyrarel.Plans;
using Cyrarel.Servers;

namespace Cyrarel.MVC.Pages
{
    /// <summary>
    /// Asks for the ticket number, contact email, plan and test options, and writes each into the
    /// model as it changes. Next stays disabled while the ticket number or the email is empty.
    /// </summary>
    public class UserDetailsPage : WizardPage, IPage
    {
        private readonly View view;
        /// <summary>
        /// Top of the next field. AddField moves it down by the field's height plus an 8-pixel gap,
        /// so three fields 20 high start at 50, 78 and 106.
        /// </summary>
        private int nextTop = 50;

        public UserDetailsPage(View view) : base("Your details")
        {
            this.view = view;

            var ticketNumber = AddField("Ticket number:", new TextBox { Name = "ticketNumber" }, 20);
            ticketNumber.TextChanged += (sender, e) => { Model.TicketNumber = ticketNumber.Text.Trim(); UpdateNextButton(); };

            var contactEmail = AddField("Contact email:", new TextBox { Name = "contactEmail" }, 20);
            contactEmail.TextChanged += (sender, e) => { Model.ContactEmail = contactEmail.Text.Trim(); UpdateNextButton(); };

            var plan = AddField("Broadband plan:", new ComboBox { Name = "plan", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" }, 20);
            plan.SelectedIndexChanged += (sender, e) => Model.Plan = (Plan)plan.SelectedItem;
            plan.Items.AddRange(BroadbandPlans.Plans);
            // Setting SelectedIndex after the items are added fires SelectedIndexChanged, so
            // Model.Plan holds the first plan before the user touches the list; an empty plan list
            // would make this assignment throw.
            plan.SelectedIndex = 0;

            // "Auto select" comes first in the list, so it is selected until the user picks a server.
            var server = AddField("Test server:", new ComboBox { Name = "server", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" }, 20);
            server.SelectedIndexChanged += (sender, e) => Model.TestingServer = (Server)server.SelectedItem;
            server.Items.AddRange(IperfServers.AllServers);
            server.SelectedIndex = 0;

            // One host per line, or several separated by commas.
            var customServers = AddField("Custom servers:", new TextBox { Name = "customServers", Multiline = true, ScrollBars = ScrollBars.Vertical }, 60);
            // Empty pieces are dropped by the split, and pieces of only spaces by the Where;
            // "a.com, b.com\r\n" becomes ["a.com", "b.com"].
            customServers.TextChanged += (sender, e) => Model.CustomServers = customServers.Text
                .Split(new[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x != "").ToArray();

            var includePathping = AddField("", new CheckBox { Name = "includePathping", Text = "Include pathping (takes several minutes more)" }, 22);
            includePathping.CheckedChanged += (sender, e) => Model.IncludePathping = includePathping.Checked;

            var testMode = AddField("", new CheckBox { Name = "testMode", Text = "Test mode (go on past warnings)" }, 22);
            testMode.CheckedChanged += (sender, e) => Model.TestMode = testMode.Checked;
        }

        private T AddField<T>(string label, T control, int height) where T : Control
        {
            Controls.Add(new Label { Text = label, Location = new Point(textLeft, nextTop + 3), AutoSize = true });
            // Controls start at x 130 and stop 20 pixels short of the page's right edge, leaving
            // the left column for the label.
            control.Location = new Point(130, nextTop);
            control.Size = new Size(Width - 150, height);
            Controls.Add(control);
            nextTop += height + 8;
            return control;
        }

        private void UpdateNextButton()
        {
            // The stored values are trimmed, so a box holding only spaces still counts as empty.
            view.EnableNextButton = !String.IsNullOrEmpty(Model.TicketNumber) && !String.IsNullOrEmpty(Model.ContactEmail);
        }

        public bool CanProceed => true;
        public bool CanGoBack => true;
        public bool CanRetry => false;
        public bool CanFinish => false;

        public void LoadPage() => UpdateNextButton();
    }
}
