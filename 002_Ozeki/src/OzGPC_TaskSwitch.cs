/*
 * Switch that starts out showing a repeated task's Enabled flag; each user toggle copies IsChecked
 * back to the task and pushes the change through the repeated task manager.
 */
using Ozeki;

namespace Ozeki
{
    public class OzGPC_TaskSwitch : OzGPC_SwitchButton
    {
        private OzRepeatedTask _task;

        public OzGPC_TaskSwitch(OzRepeatedTask task)             
        {
            _task = task;

            IsChecked = task.Enabled;
        }

        protected override void CallOnInputValueChange(OzAjaxUpdateArgs e)
        {
            base.CallOnInputValueChange(e);

            if (_task == null)
                return;

            _task.Enabled = this.IsChecked;

            OzRepeatedTaskManager.Instance.MasterUpdate(_task, false);
        }
    }
}
