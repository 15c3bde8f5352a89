/*
 * The dialog as Main starts it, and the two drop formats that fill it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace PrintClient.Tests
{
    /// <summary>
    /// Checks the dialog built on models created the way Main creates them, through Stubs.model.
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// Exists only to reach the protected OnDragDrop, so tests can drop data without a real
        /// drag.
        /// </summary>
        class DropTarget : PrintClientGUI
        {
            public DropTarget(IPrintClientModel model) : base(model)
            {
            }

            public void drop(IDataObject data)
            {
                // Position and key state are zero. With both allowed and effect set to All, the
                // handler sees an accepted drop.
                OnDragDrop(new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.All));
            }
        }

        /// <summary>
        /// The print-style combo box holds Stylesheet items; their short names are compared.
        /// </summary>
        static String[] styles(Form gui)
        {
            return ((ComboBox)Stubs.control(gui, "comboBox_printstyle")).Items.Cast<Stylesheet>().Select(s => s.ShortName).ToArray();
        }

        [Fact]
        public void startShowsSystemQueueStylesAndPrinters()
        {
            // The two arguments act like the command line's system and queue.
            using (PrintClientGUI gui = new PrintClientGUI(Stubs.model("NEWS", "SHOW.RUNDOWN")))
            {
                Assert.Equal("NEWS", Stubs.control(gui, "textBox_system").Text);
                Assert.Equal("SHOW.RUNDOWN", Stubs.control(gui, "textBox_queue").Text);
                Assert.NotEmpty(styles(gui));
                Assert.True(Stubs.control(gui, "button_print").Enabled);
                // The printer list must contain this name, so the test machine needs a printer
                // called that.
                Assert.Contains("Drucker_1", ((ComboBox)Stubs.control(gui, "comboBox_drucker")).Items.Cast<String>());
            }
        }

        [Fact]
        public void startWithAnUnknownSystemShowsWhy()
        {
            using (PrintClientGUI gui = new PrintClientGUI(Stubs.model("UNKNOWN", "SHOW.RUNDOWN")))
            {
                // The message is the resource text followed directly by the system name, with no
                // separator.
                Assert.Equal(Stubs.text("ERROR_PRINTSERVER_NAME") + "UNKNOWN", Stubs.control(gui, "label_message").Text);
                Assert.False(Stubs.control(gui, "button_print").Enabled);
            }
        }

        [Fact]
        public void droppedQueueLocationReloadsTheStyles()
        {
            using (DropTarget gui = new DropTarget(Stubs.model()))
            {
                DataObject data = new DataObject();
                // The location format is UTF-16 text "[system]queue" ending in a NUL character.
                // The dialog is expected to split it into system and queue.
                data.SetData("Avstar.CF.CmdBar.Location", new MemoryStream(Encoding.Unicode.GetBytes("[NEWS]WIRES.ALL\0")));
                gui.drop(data);

                // The styles reload off the dialog thread, so the test pumps messages until the
                // list and the print button are ready, for up to 30 seconds.
                Stubs.waitFor(() => styles(gui).Length > 0 && Stubs.control(gui, "button_print").Enabled);
                Assert.Equal("NEWS", Stubs.control(gui, "textBox_system").Text);
                Assert.Equal("WIRES.ALL", Stubs.control(gui, "textBox_queue").Text);
                // This queue gets a different style list than SHOW.RUNDOWN does.
                Assert.Equal(new[] { "news.xsl", "script.xsl" }, styles(gui));
            }
        }

        [Fact]
        public void droppedStoriesArePrintedAlone()
        {
            PrintClientModel model = Stubs.model();
            using (DropTarget gui = new DropTarget(model))
            {
                String stories = "<mos><roID><![CDATA[SHOW.RUNDOWN]]></roID>"
                    + "<story><storyID>0A1B</storyID><storySlug><![CDATA[Wetter]]></storySlug></story>"
                    + "<story><storyID>0A2C</storyID><storySlug><![CDATA[Sport]]></storySlug></story>"
                    + "<ncsID>[NEWS]</ncsID></mos>";
                DataObject data = new DataObject();
                // The first format is an empty marker. The XML in the second gives the queue in
                // roID, each story's id and slug, and the system inside the brackets of ncsID.
                data.SetData("AvstarNews.CF.Stories", new MemoryStream(new byte[0]));
                data.SetData("CF_AVSTARSTORIES", new MemoryStream(Encoding.Unicode.GetBytes(stories)));
                gui.drop(data);

                // A drop of stories triggers a printout. Once it is done, the model holds the
                // system, the queue and the story ids in drop order.
                Stubs.waitFor(() => Stubs.control(gui, "button_print").Enabled);
                Assert.Equal("NEWS", model.getSystem());
                Assert.Equal("SHOW.RUNDOWN", model.getQueue());
                Assert.Equal(new[] { "0A1B", "0A2C" }, model.getStories().Select(s => s.id));

                // getPrintout returns names relative to the model's directory, and each dropped
                // story shows up in the file's text.
                String pdf = File.ReadAllText(Path.Combine(model.getDirectory(), model.getPrintout()[0]));
                Assert.Contains("Story: 0A1B", pdf);
                Assert.Contains("Story: 0A2C", pdf);
            }
        }
    }
}
