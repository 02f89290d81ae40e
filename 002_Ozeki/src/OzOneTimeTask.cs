/*
 * Holds one message to send at a set time, stored and edited through OzOneTimeTaskManager, which
 * keeps task names unique. Tasks come from the admin form or from a parsed schedule message, whose
 * quoted parts arrive as a list. Every minute the scheduler's background pass calls Execute on
 * each stored task; once its time stamp has passed, the task sends its message through
 * FenreRaScheduler.Out and then removes itself from the manager.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ozeki.Core;
using Ozeki;
using Ozeki.Ext.SmartGrid;

namespace Ozeki
{
    [DataContract(Name = "OzOneTimeTask", Namespace = "Ozeki")]
    [OzA_Icon("ScheduledEnvelope_top_menu.svg")]
    [OzA_NiceTypeName("One time task")]
    [OzA_FormHeader(DescriptionLabel = "Creates a one time messaging task, which must be routed to a connection in Ozeki 10. (You can find the routing table on the Control Panel.)")]
    public class OzOneTimeTask : OzManagedItemWithName
    {
        /// <summary>
        /// task name
        /// </summary>
        [OzA_Order()]
        [DataMember(Name = "Name")]
        [OzA_Export(exportHeaderName: "TaskName", exportColumnIndex: 1)]
        [OzA_ComboOption()]
        [OzA_List(header: "Task name")]
        [OzA_NiceTypeName("Name")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form(description: "Task name", Label = "Name", TabPage = "General", GroupBox = "Name")]
        public override string Name { get { return base.Name; } set { base.Name = value; } }

        /// <summary>
        /// connection, which sends the message
        /// </summary>
        [DataMember()]
        [OzA_Export(exportHeaderName: "ToConnection", exportColumnIndex: 2)]
        [OzA_List(header: "To connection")]
        [OzA_Form(description: "To connection", Type = typeof(OzGPC_TextBox), CSSStyle = "width: 250px", GroupBox = "Message", TabPage = "General", Nullable = true, Description = "When the time is appropriate the following message will be sent to the selected connection.")]
        public string ToConnection { get; set; }

        /// <summary>
        /// address of the recepient
        /// </summary>
        [DataMember()]
        [OzA_Export(exportHeaderName: "ToAddress", exportColumnIndex: 3)]
        [OzA_Form(description: "To address", TabPage = "General", GroupBox = "Message", CSSStyle = "width: 250px", Popup = "The To address is optional. You may put a phone number or e-mail message here.")]
        [OzA_List(header: "To address")]
        public string ToAddress { get; set; }

        /// <summary>
        /// the message that needs to be send by this task
        /// </summary>
        [DataMember]
        [OzA_Export(exportHeaderName: "MessageText", exportColumnIndex: 4)]
        [OzA_Form(description: "Message text", Type = typeof(OzGPC_TextArea), InitParameters = new object[] { "", "", "", 4, 32, }, LabelPosition = OzA.LabelPosition.Top, CSSStyle = "width: 250px", TabPage = "General", GroupBox = "Message")]
        [OzA_List(header: "Message text")]
        public string MessageText { get; set; }

        /// <summary>
        /// the timestamp when the message needs to be send
        /// </summary>
        [OzA_List(header: "Time stamp")]
        [DataMember]
        [OzA_Export(exportHeaderName: "Timestamp", exportColumnIndex: 5)]
        [OzA_Form(description: "Time stamp", Type = typeof(OzGPC_DateTimePicker), GroupBox = "Date", TabPage = "General", Description = "Execute this task at")]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// A task made from the form starts out due one minute from now.
        /// </summary>
        public OzOneTimeTask()
        {
            TimeStamp = DateTime.Now.AddMinutes(1);
        }

        /// <summary>
        /// The list holds the quoted parts of a schedule message, at least two by the parser's
        /// check: first the name, then the message text. Only with exactly four parts are the third
        /// and fourth taken as connection and address; otherwise the message is routed to the
        /// scheduler's own connection ID, e.g. parts reminder and hello produce a message sent from
        /// the scheduler back to itself.
        /// </summary>
        public OzOneTimeTask(List<string> values, DateTime date)
        {
            this.Name = values[0];
            this.MessageText = values[1];

            if (values.Count == 4)
            {
                this.ToConnection = values[2];
                this.ToAddress = values[3];
            }
            else
                this.ToConnection = FenreRaScheduler.Instance.ID;

            this.TimeStamp = date;
        }

        /// <summary>
        /// Static, so all one-time tasks share one lock and their sends run one at a time.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Not a data member, so it is kept only in memory; it stops one instance from sending
        /// twice.
        /// </summary>
        private bool _executed;

        public void Execute()
        {
            DateTime time = this.TimeStamp;

            // Not yet due, e.g. a stamp of 10:05 checked at 10:04:30; the next pass tries again.
            if (DateTime.Now < time)
                return;

            lock (_sync)
            {
                if (_executed)
                    return;
                // Set before sending, so a repeated call on this instance returns at the check
                // above.
                _executed = true;

                FenreRaScheduler.Instance.Out(this);

                // Removal makes the task fire once and keeps later passes from seeing it.
                OzOneTimeTaskManager.Instance.Remove(this);
            }
        }
    }
}
