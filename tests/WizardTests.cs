using System.Linq;
using System.Windows.Forms;
using Cyrarel;
using Cyrarel.MVC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyrarel.Tests
{
    public class WizardTests
    {
        internal static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void DetailsPageKeepsNextDisabledUntilTicketNumberAndEmailAreFilled()
        {
            // As at the program's start, before anything is entered.
            Model.TicketNumber = Model.ContactEmail = null;
            using (var view = new View())
            {
                view.Show();
                var next = Find<Button>(view, "next");
                next.PerformClick();
                Assert.False(next.Enabled);

                var ticketNumber = Find<TextBox>(view, "ticketNumber");
                var contactEmail = Find<TextBox>(view, "contactEmail");

                ticketNumber.Text = "T-100";
                Assert.False(next.Enabled);
                contactEmail.Text = "customer@home.example";
                Assert.True(next.Enabled);
                Assert.Equal("T-100", Model.TicketNumber);

                ticketNumber.Text = " ";
                Assert.False(next.Enabled);

                Find<Button>(view, "back").PerformClick();
                Assert.Empty(view.Controls.Find("ticketNumber", true));
            }
        }
    }
}
