/*
 * Test button for one repeated task: a click runs the task's TaskTest on the server, and the
 * client-side click script, with propagation stopped, shows an alert saying the message was sent.
 */
using Ozeki;
using Ozeki.Ext.SmartGrid;

namespace Ozeki
{
    public class OzGPC_TaskTestButton : OzGPC_Button
    {
        private OzRepeatedTask _task;

        public OzGPC_TaskTestButton(OzRepeatedTask task) : base("Test")
        {
            JS.Script.OnClick.Function.IsStopPropagation = true;
            JS.Script.OnClick.Function.Custom += @" alert('The message associated with the task has been sent!', 'Task test');";
            _task = task;
        }

        public override OzEventPropagation  CallOnClick(OzAjaxUpdateArgs e)
        {
            _task.TaskTest();

            return base.CallOnClick(e);
        }
    }
}
