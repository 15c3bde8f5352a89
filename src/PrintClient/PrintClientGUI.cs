/*
 * A Windows Forms dialog that collects a target system, a queue and a print style (typed in, or
 * taken from a drag-and-drop payload), plus a printer and a copy count, and then prints, previews
 * or mails the printout the model produces. Values flow both ways: model events push text into the
 * controls, and control change handlers write back into the model and recompute which buttons are
 * enabled. Slow work (loading print styles, printing, previewing, mailing) runs on a new thread;
 * the BlockUser event disables the controls for its duration, and UI updates from those threads
 * are marshalled with Invoke. The file also holds the Stylesheet value bound to the print-style
 * list and the SMTP settings read by the mail section.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace PrintClient
{
    public class PrintClientGUI : System.Windows.Forms.Form
    {

        //delegates
        private event PrintClientGUIHandler BlockUser;


        //GUI
        private System.Windows.Forms.Label label_system;
        private System.Windows.Forms.Label label_queue;
        private System.Windows.Forms.TextBox textBox_system;
        private System.Windows.Forms.Label label_printstyle;
        private System.Windows.Forms.ComboBox comboBox_printstyle;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.Button button_print;
        private System.Windows.Forms.TextBox textBox_queue;

        /// <summary>
        /// True while a worker operation runs; complete(), the drag handlers and setEmailClient
        /// check it so nothing can be started or enabled in between.
        /// </summary>
        private bool blockUser = false;

        //Model
        private IPrintClientModel model;

        private System.Windows.Forms.Label label_drucker;
        private System.Windows.Forms.ComboBox comboBox_drucker;
        /// <summary>
        /// Holds the designer colour of the status label, captured in the constructor, so
        /// setMessage can undo the Firebrick colour left by setError.
        /// </summary>
        private Color labelForeground = Color.Black;

        //logos
        private System.Drawing.Image logoNormal;
        private System.Drawing.Image logoLight;
        /// <summary>
        /// Index of the printer last pushed to the model from the printer list.
        /// </summary>
        private int lastSelectedPrinter = -1;

        /// <summary>
        /// The message and error fields pass text into the parameterless setMessage/setError
        /// overloads on the UI thread. They are only assigned when the call came from another
        /// thread. print() and mail() read them to decide whether to restore or hide the window.
        /// </summary>
        private String message;
        private String error;
        private EmailClient emailClient;
        private System.Windows.Forms.Button button_preview;
        private System.Windows.Forms.Label label_message;
        private System.Windows.Forms.NumericUpDown numericUpDown_copies;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox_mail;
        private System.Windows.Forms.Label label_mail;
        private System.Windows.Forms.Button button_mail;
        private System.Windows.Forms.TextBox textBox_from;
        private System.Windows.Forms.Label label_from;
        private System.Windows.Forms.CheckBox checkBox_attachXML;
        private System.Windows.Forms.GroupBox groupBox_emailoptions;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Order matters: controls must exist before the model listeners are attached, and the
        /// handle must exist before any Invoke or InvokeRequired check, which the stylesheet
        /// loading and BlockUser raising below already need.
        /// </summary>
        public PrintClientGUI(IPrintClientModel model)
        {
            InitializeComponent();
            this.model = model;

            labelForeground = label_message.ForeColor;

            //Listeners
            model.Message += new EventHandler(setMessage);
            model.Error += new EventHandler(setError);
            model.System += new EventHandler(setSystem);
            model.Queue += new EventHandler(setQueue);
            model.Printstyle += new EventHandler(setPrintstyle);
            model.Printer += new EventHandler(setPrinter);
            BlockUser += new PrintClientGUIHandler(setBlockUser);

            //erzeugen des Handles des Dialoges
            //aus Sicherheitsgruenden (FB1452)
            CreateHandle();
            // Assigning these boxes fires their TextChanged handlers, which write the same values
            // back into the model.
            textBox_system.Text = model.getSystem();
            textBox_queue.Text = model.getQueue();
            // Print styles are loaded only when both a system and a queue are already known;
            // otherwise the list stays empty until a drop or edit supplies them.
            if (model.getSystem() != null && model.getSystem().Length != 0 && model.getQueue() != null && model.getQueue().Length != 0)
            {
                setStylesheets();
            }

            // The printer list must be filled first, because setting SelectedItem to a name that
            // is not in Items leaves no selection.
            loadPrinter();
            setPrinter(model.getPrinter());

            setEmailClient(new EmailClient());
            if (textBox_from.Text.Length > 0)
            {
                getEmailClient().setFrom(textBox_from.Text);
            }
            if (textBox_mail.Text.Length > 0)
            {
                getEmailClient().setEmailAdress(textBox_mail.Text);
            }

            // Pre-ticks the XML attachment box when the model is already set to request PDF plus
            // XML.
            if (model.getFiletype() == Constants.PDF_AND_XML_REQUEST)
            {
                checkBox_attachXML.Checked = true;
            }


        }

        /// <summary>
        /// Does nothing when the same instance is passed again. For a non-null client it copies
        /// recipient and sender into the text boxes. If the SMTP host is empty, it collapses the
        /// mail group and shrinks the form by the group's height, e.g. a 400 px form with a 120 px
        /// group becomes 280 px. It then subscribes to the client's address event and, unless
        /// blocked, recomputes the buttons.
        /// </summary>
        public void setEmailClient(EmailClient emailClient) {
            if (this.emailClient != emailClient) {
                this.emailClient = emailClient;
                if (this.emailClient != null)
                {
                    textBox_mail.Text = getEmailClient().getEmailAdress();
                    textBox_from.Text = getEmailClient().getFrom();
                    if (this.emailClient.getSMTPConfiguration() != null)
                    {
                        if (String.IsNullOrEmpty(getEmailClient().getSMTPConfiguration().host))
                        {
                            this.Height = this.Height - groupBox_emailoptions.Height;
                            groupBox_emailoptions.Height = 0;
                            this.Refresh();

                        }
                        textBox_from.Enabled = getEmailClient().getSMTPConfiguration().isFromEditable;
                    }


                }
                else
                {
                    textBox_from.Text = "";
                }
                this.emailClient.Emailadress += new EventHandler(setEmailAdress);
                if (!blockUser)
                {
                    enableButtons();
                }
            }
        }

        /// <summary>
        /// Creates and installs a client lazily, so callers never receive null.
        /// </summary>
        public EmailClient getEmailClient()
        {
            if (emailClient == null)
            {
                setEmailClient(new EmailClient());
            }
            return emailClient;
        }

        /// <summary>
        /// From a worker thread the text is parked in the message field and the call re-enters on
        /// the UI thread through the parameterless overload. Non-blank text shows the light logo
        /// and blank text the normal one; the colour is reset to the captured foreground.
        /// </summary>
        public void setMessage(String message)
        {
            if (label_message.InvokeRequired)
            {
                this.message = message;
                label_message.Invoke(new MethodInvoker(setMessage));
            }
            else
            {
                if (message != null && message.Trim().Length > 0)
                {
                    label_message.Image = getLogoLight();
                }
                else
                {
                    label_message.Image = getLogoNormal();
                }
                label_message.Text = message;
                label_message.ForeColor = this.labelForeground;
            }
        }

        private void setMessage()
        {
            setMessage(this.message);
        }

        /// <summary>
        /// Same marshalling and logo choice as setMessage, but the text is drawn in Firebrick to
        /// mark an error.
        /// </summary>
        public void setError(String errorMessage)
        {
            if (label_message.InvokeRequired)
            {
                this.error = errorMessage;
                label_message.Invoke(new MethodInvoker(setError));
            }
            else
            {
                if (errorMessage != null && errorMessage.Trim().Length > 0)
                {
                    label_message.Image = getLogoLight();
                }
                else
                {
                    label_message.Image = getLogoNormal();
                }
                label_message.Text = errorMessage;
                label_message.ForeColor = System.Drawing.Color.Firebrick;
            }
        }

        private void setError()
        {
            setError(this.error);
        }


        /// <summary>
        /// Only the exact strings "True" and "False" change the flag; any other string leaves it as
        /// it was but still reapplies the control state. On unlock, the status line is cleared only
        /// if it still shows the loading or printing text, so an error shown during the operation
        /// stays visible.
        /// </summary>
        public void setBlockUser(String message)
        {
            if (message.Equals(bool.TrueString))
            {
                blockUser = true;
            }
            if (message.Equals(bool.FalseString))
            {
                blockUser = false;
            }
            
            if (!blockUser)
            {
                if (label_message.Text.Equals(PrintClientResourceManager.getResources().GetString("LOADING_PRINTSTYLES")) ||
                    label_message.Text.Equals(PrintClientResourceManager.getResources().GetString("PRINTING")))
                {
                    setMessage("");
                }
            }

            if (blockUser)
            {
                // Invoke is used even on the UI thread, where it simply runs the delegate
                // synchronously; it needs the handle created in the constructor.
                this.Invoke(new MethodInvoker(setBlockUserTrue));
            }
            else
            {
                this.Invoke(new MethodInvoker(setBlockUserFalse));
            }
        }

        /// <summary>
        /// Cancel and the text boxes stay enabled, so the dialog can still be closed while work
        /// runs.
        /// </summary>
        private void setBlockUserTrue()
        {
            label_system.Enabled = false;
            label_queue.Enabled = false;
            label_drucker.Enabled = false;
            label_printstyle.Enabled = false;
            comboBox_drucker.Enabled = false;
            comboBox_printstyle.Enabled = false;
            button_print.Enabled = false;
            button_preview.Enabled = false;
            button_mail.Enabled = false;
        }

        /// <summary>
        /// Buttons are not simply re-enabled; enableButtons decides from the current model state.
        /// </summary>
        private void setBlockUserFalse()
        {
            label_system.Enabled = true;
            label_queue.Enabled = true;
            label_drucker.Enabled = true;
            label_printstyle.Enabled = true;
            comboBox_printstyle.Enabled = true;
            comboBox_drucker.Enabled = true;
            enableButtons();
        }

        /// <summary>
        /// Print and preview need complete(). Mail additionally needs a valid recipient list and a
        /// valid single sender address.
        /// </summary>
        private void enableButtons()
        {
            bool completeValue = complete();
            button_print.Enabled = completeValue;
            button_preview.Enabled = completeValue;
            button_mail.Enabled = completeValue && EmailClient.IsValidEmails(getEmailClient().getEmailAdress()) && EmailClient.IsValidEmail(getEmailClient().getFrom());

        }

        private void setSystem(String system)
        {
            textBox_system.Text = system;
        }

        private void setQueue(String queue)
        {
            textBox_queue.Text = queue;
        }

        /// <summary>
        /// SelectedValue is matched against the ShortName value member; null is ignored so the
        /// current selection stays.
        /// </summary>
        private void setPrintstyle(String printstyle)
        {
            if (printstyle != null)
            {
                comboBox_printstyle.SelectedValue = printstyle;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #region Vom Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintClientGUI));
            this.label_system = new System.Windows.Forms.Label();
            this.label_queue = new System.Windows.Forms.Label();
            this.textBox_system = new System.Windows.Forms.TextBox();
            this.label_printstyle = new System.Windows.Forms.Label();
            this.comboBox_printstyle = new System.Windows.Forms.ComboBox();
            this.button_cancel = new System.Windows.Forms.Button();
            this.button_print = new System.Windows.Forms.Button();
            this.textBox_queue = new System.Windows.Forms.TextBox();
            this.label_drucker = new System.Windows.Forms.Label();
            this.comboBox_drucker = new System.Windows.Forms.ComboBox();
            this.button_preview = new System.Windows.Forms.Button();
            this.label_message = new System.Windows.Forms.Label();
            this.numericUpDown_copies = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label_mail = new System.Windows.Forms.Label();
            this.button_mail = new System.Windows.Forms.Button();
            this.label_from = new System.Windows.Forms.Label();
            this.checkBox_attachXML = new System.Windows.Forms.CheckBox();
            this.textBox_from = new System.Windows.Forms.TextBox();
            this.textBox_mail = new System.Windows.Forms.TextBox();
            this.groupBox_emailoptions = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_copies)).BeginInit();
            this.groupBox_emailoptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // label_system
            // 
            resources.ApplyResources(this.label_system, "label_system");
            this.label_system.Name = "label_system";
            // 
            // label_queue
            // 
            resources.ApplyResources(this.label_queue, "label_queue");
            this.label_queue.Name = "label_queue";
            // 
            // textBox_system
            // 
            resources.ApplyResources(this.textBox_system, "textBox_system");
            this.textBox_system.Name = "textBox_system";
            this.textBox_system.TextChanged += new System.EventHandler(this.textBox_system_TextChanged);
            // 
            // label_printstyle
            // 
            resources.ApplyResources(this.label_printstyle, "label_printstyle");
            this.label_printstyle.Name = "label_printstyle";
            // 
            // comboBox_printstyle
            // 
            resources.ApplyResources(this.comboBox_printstyle, "comboBox_printstyle");
            this.comboBox_printstyle.Name = "comboBox_printstyle";
            this.comboBox_printstyle.SelectedIndexChanged += new System.EventHandler(this.comboBox_printstyle_SelectedIndexChanged);
            // 
            // button_cancel
            // 
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.button_cancel, "button_cancel");
            this.button_cancel.Name = "button_cancel";
            // 
            // button_print
            // 
            resources.ApplyResources(this.button_print, "button_print");
            this.button_print.Name = "button_print";
            this.button_print.Click += new System.EventHandler(this.button_print_Click);
            // 
            // textBox_queue
            // 
            resources.ApplyResources(this.textBox_queue, "textBox_queue");
            this.textBox_queue.Name = "textBox_queue";
            this.textBox_queue.TextChanged += new System.EventHandler(this.textBox_queue_TextChanged);
            // 
            // label_drucker
            // 
            resources.ApplyResources(this.label_drucker, "label_drucker");
            this.label_drucker.Name = "label_drucker";
            // 
            // comboBox_drucker
            // 
            resources.ApplyResources(this.comboBox_drucker, "comboBox_drucker");
            this.comboBox_drucker.Name = "comboBox_drucker";
            this.comboBox_drucker.SelectedIndexChanged += new System.EventHandler(this.comboBox_drucker_SelectedIndexChanged);
            // 
            // button_preview
            // 
            resources.ApplyResources(this.button_preview, "button_preview");
            this.button_preview.Name = "button_preview";
            this.button_preview.UseVisualStyleBackColor = true;
            this.button_preview.Click += new System.EventHandler(this.button_preview_Click);
            // 
            // label_message
            // 
            resources.ApplyResources(this.label_message, "label_message");
            this.label_message.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label_message.Image = global::PrintClient.Properties.Resources.firmenlogo1;
            this.label_message.MaximumSize = new System.Drawing.Size(416, 0);
            this.label_message.MinimumSize = new System.Drawing.Size(416, 48);
            this.label_message.Name = "label_message";
            // 
            // numericUpDown_copies
            // 
            resources.ApplyResources(this.numericUpDown_copies, "numericUpDown_copies");
            this.numericUpDown_copies.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_copies.Name = "numericUpDown_copies";
            this.numericUpDown_copies.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label_mail
            // 
            resources.ApplyResources(this.label_mail, "label_mail");
            this.label_mail.Name = "label_mail";
            // 
            // button_mail
            // 
            resources.ApplyResources(this.button_mail, "button_mail");
            this.button_mail.Name = "button_mail";
            this.button_mail.UseVisualStyleBackColor = true;
            this.button_mail.Click += new System.EventHandler(this.button_mail_Click);
            // 
            // label_from
            // 
            resources.ApplyResources(this.label_from, "label_from");
            this.label_from.Name = "label_from";
            // 
            // checkBox_attachXML
            // 
            resources.ApplyResources(this.checkBox_attachXML, "checkBox_attachXML");
            this.checkBox_attachXML.Name = "checkBox_attachXML";
            this.checkBox_attachXML.UseVisualStyleBackColor = true;
            // 
            // textBox_from
            // 
            resources.ApplyResources(this.textBox_from, "textBox_from");
            this.textBox_from.Name = "textBox_from";
            this.textBox_from.TextChanged += new System.EventHandler(this.textBox_from_TextChanged);
            // 
            // textBox_mail
            // 
            resources.ApplyResources(this.textBox_mail, "textBox_mail");
            this.textBox_mail.Name = "textBox_mail";
            this.textBox_mail.TextChanged += new System.EventHandler(this.textBox_mail_TextChanged);
            // 
            // groupBox_emailoptions
            // 
            this.groupBox_emailoptions.Controls.Add(this.textBox_mail);
            this.groupBox_emailoptions.Controls.Add(this.checkBox_attachXML);
            this.groupBox_emailoptions.Controls.Add(this.button_mail);
            this.groupBox_emailoptions.Controls.Add(this.label_mail);
            this.groupBox_emailoptions.Controls.Add(this.label_from);
            this.groupBox_emailoptions.Controls.Add(this.textBox_from);
            resources.ApplyResources(this.groupBox_emailoptions, "groupBox_emailoptions");
            this.groupBox_emailoptions.Name = "groupBox_emailoptions";
            this.groupBox_emailoptions.TabStop = false;
            // 
            // PrintClientGUI
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.groupBox_emailoptions);
            this.Controls.Add(this.label_message);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numericUpDown_copies);
            this.Controls.Add(this.button_preview);
            this.Controls.Add(this.comboBox_drucker);
            this.Controls.Add(this.label_drucker);
            this.Controls.Add(this.button_print);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.comboBox_printstyle);
            this.Controls.Add(this.label_printstyle);
            this.Controls.Add(this.textBox_queue);
            this.Controls.Add(this.textBox_system);
            this.Controls.Add(this.label_queue);
            this.Controls.Add(this.label_system);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "PrintClientGUI";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PrintClientGUI_FormClosing);
            this.Load += new System.EventHandler(this.PrintClientGUI_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.clientDrag_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.clientDrag_DragEnter);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_copies)).EndInit();
            this.groupBox_emailoptions.ResumeLayout(false);
            this.groupBox_emailoptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Only the first format the data object reports is checked; for anything else Effect stays
        /// None and the drop is refused.
        /// </summary>
        private void clientDrag_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (!blockUser)
            {
                String format = e.Data.GetFormats(false)[0];
                if ("Avstar.CF.CmdBar.Location".Equals(format) || "AvstarNews.CF.Stories".Equals(format))
                {
                    e.Effect = DragDropEffects.All;
                }
            }
        }

        //Handling des DragDrop Ereignisses
        private void clientDrag_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Snapshot of system and queue, compared after the drop to see whether anything
            // changed.
            String old_system = textBox_system.Text;
            String old_queue = textBox_queue.Text;

            // Stories are cleared on every drop, so a queue-only drop or a blocked drop leaves the
            // model without stories.
            this.model.setStories(null);

            //Drop auswerten
            if (!blockUser)
            {
                String format = e.Data.GetFormats(false)[0];
                if ("AvstarNews.CF.Stories".Equals(format))
                {
                    storiesDragDrop(sender, e);
                }
                else if ("Avstar.CF.CmdBar.Location".Equals(format))
                {
                    queueDragDrop(sender, e);
                }
            }

            // Only a changed system or queue triggers reloading. A non-empty system locks the
            // controls and reloads print styles on a new thread, because printSelectionChanged
            // calls the model and must not stall the UI thread; an empty system just recomputes
            // the buttons.
            if ((old_system != this.textBox_system.Text) || (old_queue != this.textBox_queue.Text))
            {
                if (this.textBox_system.Text != null && this.textBox_system.Text != "")
                {
                    
                    if (BlockUser != null)
                    {
                        BlockUser.Invoke(bool.TrueString);
                    }
                    

                    setMessage(PrintClientResourceManager.getResources().GetString("LOADING_PRINTSTYLES"));
                    //Denn aenderung der system hat sowohle printstyle als auch evtl SystemStatus Fehler zur Folge
                    //daher continue bei printSelectionChanged
                    ThreadStart ts = new ThreadStart(printSelectionChanged); 

                    Thread newThread = new Thread(ts); 
                    newThread.Start();

                }
                else
                {
                    enableButtons();
                }
            }
        }

        /// <summary>
        /// The payload is read as a MemoryStream and decoded as UTF-16, then parsed by plain string
        /// search rather than an XML parser.
        /// </summary>
        private void storiesDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            //Daten abholen
            System.Windows.Forms.IDataObject data = e.Data;

            byte[] buffer = ((MemoryStream)data.GetData("CF_AVSTARSTORIES")).ToArray();

            //Länge und Inhalt bestimmen
            Decoder d = Encoding.Unicode.GetDecoder();
            int len = d.GetCharCount(buffer, 0, buffer.Length);

            char[] chars = new char[len];
            d.GetChars(buffer, 0, buffer.Length, chars, 0);

            String strData = new String(chars);

            //Daten auswerten

            String order;
            //Anfang des Abschnitts des roID tag
            int searchstart = strData.IndexOf("<roID>");

            //Ende des Abschnitts des roID tags
            int searchstop = strData.IndexOf("]]>", searchstart);

            //Daraus den String erstellen (+ Länge des roID tags)
            order = strData.Substring(searchstart + 15,  searchstop - (searchstart + 15));

            List<Story> stories = new List<Story>();
            searchstart = strData.IndexOf("<storyID>", searchstop);
            String storyID;
            // Loops over each "<storyID>" after the previous position, pairing each ID with the
            // slug that follows it; it ends when no further ID is found.
            while (searchstart != -1)
            {
                //get the StoryID in between
                searchstop = strData.IndexOf("</storyID>", searchstart);
                storyID = strData.Substring(searchstart + "<storyID>".Length, searchstop - (searchstart + "<storyID>".Length));
                String name;
                searchstart = strData.IndexOf("<storySlug>", searchstop);
                searchstop = strData.IndexOf("</storySlug>", searchstart);
                // Skips "<storySlug><![CDATA[" (20 chars) and stops 3 chars before "</storySlug>"
                // to drop "]]>". For "<storySlug><![CDATA[Intro]]></storySlug>" this yields
                // "Intro".
                name = strData.Substring(searchstart +  "<storySlug>".Length + "<![CDATA[".Length, (searchstop - "]]>".Length) - (searchstart + "<storySlug>".Length + "<![CDATA[".Length));

                stories.Add(new Story(storyID, name));

                searchstart = strData.IndexOf("<storyID>", searchstop);
            }
            this.model.setStories(stories);

            // Writing the text boxes fires their TextChanged handlers, which update the model; the
            // drop handler then compares them with the snapshot.
            this.textBox_queue.Text = order;

            searchstart = strData.IndexOf("<ncsID>");
            searchstop = strData.IndexOf("</ncsID");

            // The 7 skips "<ncsID>"; the end search needs no closing ">" to find the tag.
            String system_raw = strData.Substring(searchstart + 7, searchstop - (searchstart + 7));

            // Takes the text between the first character and the last "]", e.g. "[host1]" becomes
            // "host1".
            String system_ip = system_raw.Substring(1, system_raw.LastIndexOf("]") - 1);

            this.textBox_system.Text = system_ip;
        }

        /// <summary>
        /// Tries ASCII first. If the second character is NUL (as with UTF-16 text, where "[" is
        /// stored as 0x5B 0x00) or the first is not "[", it decodes again as UTF-16 and drops the
        /// final character. The data needs at least two characters for the check.
        /// </summary>
        private void queueDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            //Daten abholen
            System.Windows.Forms.IDataObject data = e.Data;

            System.Windows.Forms.DataFormats.Format format = System.Windows.Forms.DataFormats.GetFormat(data.GetFormats(false)[0]);
            byte[] buffer = ((MemoryStream)data.GetData(format.Name)).ToArray();

            //Laenge und Inhalt bestimmen
            Decoder d = Encoding.ASCII.GetDecoder();
            Decoder dUni = Encoding.Unicode.GetDecoder();
            int len = d.GetCharCount(buffer, 0, buffer.Length);

            char[] chars = new char[len];
            d.GetChars(buffer, 0, buffer.Length, chars, 0);
            String temp = new String(chars);

            if (temp.ToCharArray()[1] == 0 || temp.ToCharArray()[0] != '[')
            {
                len = dUni.GetCharCount(buffer, 0, buffer.Length);

                chars = new char[len];
                dUni.GetChars(buffer, 0, buffer.Length, chars, 0);
                temp = new String(chars);
                temp = temp.Substring(0, temp.Length - 1);
            }

            //Daten aufspalten
            String system_ip;
            String queue;

            //Systemname extrahieren
            system_ip = temp.Substring(1, temp.LastIndexOf("]") - 1);

            //Queuename extrahieren
            queue = temp.Substring(temp.LastIndexOf("]") + 1);

            this.textBox_system.Text = system_ip;
            this.textBox_queue.Text = queue;
        }
        
        /// <summary>
        /// Every keystroke goes into the model; unlike the queue handler, it does not recompute the
        /// buttons.
        /// </summary>
        private void textBox_system_TextChanged(object sender, EventArgs e)
        {
            this.model.setSystem(textBox_system.Text);
        }

        /// <summary>
        /// Runs on a worker thread. It clears the print-style binding on the UI thread, then asks
        /// the model for the system status. A status of -1 skips both branches; offline shows an
        /// error with the system name appended; online reloads the stylesheets, which marshal
        /// themselves. It unlocks at the end, which setStylesheets also does.
        /// </summary>
        public void printSelectionChanged()
        {
            setBlockUser(bool.TrueString);

            this.Invoke(new MethodInvoker(delegate { comboBox_printstyle.DataSource = null; }));

            int systemStatus = model.getSystemStatus();
            if (systemStatus != -1)
            {
                if (systemStatus == Constants.OFFLINE)
                {
                    setError(PrintClientResourceManager.getResources().GetString("SYSTEM_OFFLINE") + model.getSystem());
                }
                else if (systemStatus == Constants.ONLINE)
                {
                    setStylesheets();
                }
            }

            setBlockUser(bool.FalseString);
        }

        /// <summary>
        /// Runs on the UI thread. It saves the model's print style before rebinding, because
        /// setting DataSource fires SelectedIndexChanged and overwrites it with the first entry,
        /// then writes the saved value back. An empty or null result clears the model's print
        /// style. It always ends by raising BlockUser with False.
        /// </summary>
        public void setStylesheets()
        {
            if (comboBox_printstyle.InvokeRequired)
            {
                comboBox_printstyle.Invoke(new MethodInvoker(setStylesheets));
            }
            else
            {
                Stylesheet[] styles = model.getStylesheets(textBox_system.Text);
                if (styles != null && styles.Length != 0)
                {
                    ArrayList printstyles = new ArrayList(styles);

                    String temp = model.getPrintstyle();

                    // Unbinding first keeps the new display and value members from being applied
                    // to the old list.
                    comboBox_printstyle.DataSource = null;
                    comboBox_printstyle.BeginUpdate();

                    comboBox_printstyle.DisplayMember = "LongName";
                    comboBox_printstyle.ValueMember = "ShortName";
                    comboBox_printstyle.DataSource = printstyles;
                    comboBox_printstyle.EndUpdate();
                    //printstyle alten Eintrag wiederherstellen. Eventuell nicht immer absolut exakt
                    //wegen unterschiedliche Anzahl an Stylesheets
                    if (temp != null)
                    {
                        model.setPrintstyle(temp);
                    }
                }
                else
                {
                    model.setPrintstyle(null);
                }
                if (BlockUser != null)
                {
                    BlockUser.Invoke(bool.FalseString);
                }
            }
        }

        /// <summary>
        /// Off the UI thread the argument is not carried over; the UI thread reads the printer from
        /// the model again instead.
        /// </summary>
        private void setPrinter(String printer)
        {
            if (comboBox_drucker.InvokeRequired)
            {
                comboBox_drucker.Invoke(new MethodInvoker(setPrinterFromModel));
            }
            else
            {
                comboBox_drucker.SelectedItem = printer;
            }
        }

        private void setPrinterFromModel()
        {
            setPrinter(model.getPrinter());
        }

        /// <summary>
        /// Fills the list in the order PrinterSettings.InstalledPrinters returns, without selecting
        /// anything.
        /// </summary>
        private void loadPrinter()
        {
            foreach (string printerName in PrinterSettings.InstalledPrinters)
            {
                comboBox_drucker.Items.Add(printerName);
            }
        }

        private void textBox_queue_TextChanged(object sender, EventArgs e)
        {
            model.setQueue(textBox_queue.Text);
            enableButtons();
        }

        private void comboBox_printstyle_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A missing selection is stored as "", so complete() treats it as no print style.
            model.setPrintstyle(comboBox_printstyle.SelectedValue != null ? comboBox_printstyle.SelectedValue.ToString() : "");
            enableButtons();
        }

        /// <summary>
        /// All three values must be non-empty and nothing may be running; e.g. system "s", style
        /// "x" with an empty queue gives false.
        /// </summary>
        private bool complete()
        {
            return !blockUser && model.getPrintstyle() != null && model.getPrintstyle().Length > 0 &&
                model.getQueue() != null && model.getQueue().Length > 0 &&
                model.getSystem() != null && model.getSystem().Length > 0;
        }

        /// <summary>
        /// Locks the controls before starting the thread, so a second click cannot start a parallel
        /// print.
        /// </summary>
        private void button_print_Click(object sender, EventArgs e)
        {
            if (BlockUser != null)
            {
                BlockUser.Invoke(bool.TrueString);
            }

            setMessage(PrintClientResourceManager.getResources().GetString("PRINTING"));

            ThreadStart ts = new ThreadStart(print);
            Thread newThread = new Thread(ts);
            newThread.Start();
        }


        /// <summary>
        /// Minimised windows report negative coordinates (around -32000), so only a positive
        /// location is stored as the one to restore.
        /// </summary>
        private void hideForPrinting()
        {
            if (this.Location.X > 0 && this.Location.Y > 0)
            {
                Properties.Settings.Default.DialogLocation = this.Location;
            }
            this.WindowState = FormWindowState.Minimized;
        }

        private void showAfterPrinting()
        {
            this.WindowState = FormWindowState.Normal;
        }

        //Senden an den Drucker
        private void print()
        {
            // Runs on a worker thread and prints only the first path, using the copy count from
            // the spinner. Unlocking clears the printing status through setMessage(""), which from
            // this thread also empties the message field. The window is then hidden unless a later
            // message or a stored error is non-empty, in which case it is restored so the text can
            // be read.
            this.Invoke(new MethodInvoker(hideForPrinting));
            
            String[] paths = model.getPrintout();
            String printout = paths != null && paths.Length > 0 ? paths[0] : null;
            if (printout != null)
            {
                model.printPDF(printout, Convert.ToInt32(this.numericUpDown_copies.Value));
            }
            if (BlockUser != null)
            {
                BlockUser.Invoke(bool.FalseString);
            }
            if ((message != null && message.Length != 0) || (error != null && error.Length != 0))
            {
                this.Invoke(new MethodInvoker(showAfterPrinting));
            }
            else
            {
                this.Invoke(new MethodInvoker(Hide));
            }
        }

        /// <summary>
        /// Clears the model's printer for the call, so the single-argument printPDF runs without a
        /// printer, then puts the saved printer back. Unlike printing, the window is always
        /// restored afterwards.
        /// </summary>
        private void preview()
        {
            this.Invoke(new MethodInvoker(hideForPrinting));
            String printer = model.getPrinter();
            model.setPrinter(null);
            String[] paths = model.getPrintout();
            if (paths != null)
            {
                String printout = paths[0];
                if (printout != null)
                {
                    model.printPDF(printout);
                }
            }
            if (BlockUser != null)
            {
                BlockUser.Invoke(bool.FalseString);
            }
            model.setPrinter(printer);
            this.Invoke(new MethodInvoker(showAfterPrinting));
        }

        public static string getSubject(string system, string queue)
        {
            // For system "sys1" and queue "News" this yields "[sys1] News".
            return "[" + system + "] " + queue;
        }

        public static string getMailMessageText()
        {
            return "";
        }

        /// <summary>
        /// When the XML box is ticked, the file type is switched only around getPrintout and
        /// restored right after, so the model keeps its previous type. Every returned name is
        /// prefixed with the model directory, e.g. "C:\out" and "a.pdf" become "C:\out\a.pdf". A
        /// send failure is shown as an error, which also keeps the window open.
        /// </summary>
        private void mail()
        {
            this.Invoke(new MethodInvoker(hideForPrinting));
            int oldFiletype = model.getFiletype();
            if (checkBox_attachXML.Checked)
            {
                model.setFiletype(Constants.PDF_AND_XML_REQUEST);
            }
            String[] paths = model.getPrintout();
            model.setFiletype(oldFiletype);
            if (paths != null && paths.Length > 0)
            {
                String subject = PrintClientGUI.getSubject(model.getSystem(), model.getQueue());
                String text = PrintClientGUI.getMailMessageText();
                
                for (int i = 0; i < paths.Length; i++)
                {
                    paths[i] = model.getDirectory() + "\\" + paths[i];
                }
                try
                {
                    this.getEmailClient().sendMail(subject, text, paths);
                }
                catch (Exception e)
                {
                    setError(e.Message);
                }
            }
            if (BlockUser != null)
            {
                BlockUser.Invoke(bool.FalseString);
            }
            if ((message != null && message.Length != 0) || (error != null && error.Length != 0))
            {
                this.Invoke(new MethodInvoker(showAfterPrinting));
            }
            else
            {
                this.Invoke(new MethodInvoker(Hide));
            }
        }

        /// <summary>
        /// Writes back only when the selection differs from the model, so a selection made by
        /// setPrinter from the model does not loop back into it.
        /// </summary>
        private void comboBox_drucker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBox_drucker.SelectedItem != null && !comboBox_drucker.SelectedItem.Equals(model.getPrinter()))
            {
                model.setPrinter(comboBox_drucker.SelectedItem.ToString());
                lastSelectedPrinter = comboBox_drucker.SelectedIndex;
            }
        }

        /// <summary>
        /// Both logos are loaded from the icons folder under the application base directory on
        /// first use and then cached; Image.FromFile throws if the file is missing.
        /// </summary>
        Image getLogoNormal()
        {
            if (logoNormal == null)
            {
                logoNormal = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", "firmenlogo.png"));
            }
            return logoNormal;
        }

        Image getLogoLight()
        {
            if (logoLight == null)
            {
                logoLight = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", "firmenlogo2.png"));
            }
            return logoLight;
        }

        private void button_preview_Click(object sender, EventArgs e)
        {
            if (BlockUser != null)
            {
                BlockUser.Invoke(bool.TrueString);
            }

            setMessage(PrintClientResourceManager.getResources().GetString("PRINTING"));

            ThreadStart ts = new ThreadStart(preview);
            Thread newThread = new Thread(ts);
            newThread.Start();
        }

        /// <summary>
        /// Stores a positive location and persists all settings, including any location saved
        /// before minimising.
        /// </summary>
        private void PrintClientGUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.Location.X > 0 && this.Location.Y > 0)
            {
                Properties.Settings.Default.DialogLocation = this.Location;
            }
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Restores the saved position only when both coordinates are positive, so a default or
        /// minimised value is ignored.
        /// </summary>
        private void PrintClientGUI_Load(object sender, EventArgs e)
        {
            Point lastLocation = Properties.Settings.Default.DialogLocation;
            if (lastLocation.X > 0 && lastLocation.Y > 0)
            {
                //.. to set the form position and size from last used settings
                this.Location = lastLocation;
            }
        }

        private void textBox_mail_TextChanged(object sender, EventArgs e)
        {
            getEmailClient().setEmailAdress(textBox_mail.Text);
        }

        /// <summary>
        /// When the configuration forbids editing, any typed change is replaced by the configured
        /// sender address. Without a configuration, the text is taken as the sender.
        /// </summary>
        private void textBox_from_TextChanged(object sender, EventArgs e)
        {
            if (getEmailClient() != null && getEmailClient().getSMTPConfiguration() != null)
            {
                if (getEmailClient().getSMTPConfiguration().isFromEditable)
                {
                    getEmailClient().setFrom(textBox_from.Text);
                }
                else
                {
                    textBox_from.Text = getEmailClient().getSMTPConfiguration().from;
                }
            }
            else
            {
                getEmailClient().setFrom(textBox_from.Text);
            }
        }

        /// <summary>
        /// Handler for the client's address event. It copies recipient and sender into the boxes
        /// only when they differ, so their TextChanged handlers do not push the same value back.
        /// Null values clear the boxes, and the sender box's enabled state follows the
        /// configuration.
        /// </summary>
        private void setEmailAdress(String smth)
        {
            String messageEmailClient = getEmailClient().getEmailAdress();
            if (messageEmailClient == null)
            {
                if(textBox_mail.Text.Length > 0){
                    textBox_mail.Text = "";
                }
                
            }
            else if (!messageEmailClient.Equals(textBox_mail.Text))
            {
                textBox_mail.Text = messageEmailClient;
            }
            String fromEmailClient = getEmailClient().getFrom();
            if (fromEmailClient == null)
            {
                if (textBox_from.Text.Length > 0)
                {
                    textBox_from.Text = "";
                }
            }
            else if (!fromEmailClient.Equals(textBox_from.Text))
            {
                textBox_from.Text = fromEmailClient;
            }
            if (getEmailClient().getSMTPConfiguration() != null)
            {
                textBox_from.Enabled = getEmailClient().getSMTPConfiguration().isFromEditable;
            }
            enableButtons();
        }

        /// <summary>
        /// Same pattern as printing: lock, show the printing status, then send on a new thread.
        /// </summary>
        private void button_mail_Click(object sender, EventArgs e)
        {
            if (BlockUser != null)
            {
                BlockUser.Invoke(bool.TrueString);
            }

            setMessage(PrintClientResourceManager.getResources().GetString("PRINTING"));

            ThreadStart ts = new ThreadStart(mail);
            Thread newThread = new Thread(ts);
            newThread.Start();
        }


    }

    /// <summary>
    /// Bound to the print-style list: LongName is shown and ShortName is the selected value.
    /// Binding reads properties, which is why the fields are exposed through getters.
    /// </summary>
    public struct Stylesheet
    {
        String longName;
        String shortName;
        public Stylesheet(String longName, String shortName)
        {
            this.longName = longName;
            this.shortName = shortName;
        }

        public String ShortName
        {
            get
            {
                return shortName;
            }
        }

        public String LongName
        {
            get
            {
                return longName;
            }
        }
    }

    /// <summary>
    /// Of these settings the form reads host (an empty host collapses the mail section),
    /// isFromEditable, which defaults to true, and from, used as the fixed sender when editing is
    /// not allowed.
    /// </summary>
    public class SMTPConfiguration {
        public string host;
        public string user;
        public string password;
        public bool useSSL;
        public string from;
        public bool isFromEditable = true;
    }
}
