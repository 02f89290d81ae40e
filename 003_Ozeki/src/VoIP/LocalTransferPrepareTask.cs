/*
 * Prepares a local call for an attended transfer. It refuses unless the call, and any target call,
 * is in a call state and no transfer is already flagged, and then marks the transfer as started. A
 * call that is not held yet is first put on hold by a hold request. It moves to the Transferring
 * state only after that request finishes.
 */
using System;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class LocalTransferPrepareTask : AbstractLocalTransferTask
    {
        private ILocalInviteManager _inviteManager;
        private ILog _logger;
        private ICall _target;

        public LocalTransferPrepareTask(IInternalLocalCall call, SessionReferManager session, ILocalReferManager referManager, ILocalInviteManager inviteManager, ILog logger, ICall target)
            : base(call, session, referManager)
        {
            _inviteManager = inviteManager;
            _logger = logger;
            _target = target;
        }

        public override string Type { get { return "REFER prepare"; } }

        protected override bool LocalRequest { get { return true; } }

        protected override bool OnStart()
        {
            // Each refusal below calls OnFinished before it returns false.
            if (Call.CallState == CallState.Transferring)
            {
                LogManager.LogWithCode(_logger, 70033, "Cannot prepare attended transfer. Call is in Transferring state.");
                OnFinished();
                return false;
            }

            if (!CallStateEx.IsInCall(Call.CallState))
            {
                LogManager.LogWithCode(_logger, 70033, "Cannot prepare attended transfer. Call is in invalid state. State:" + Call.CallState.ToString());
                OnFinished();
                return false;
            }

            // A null target is allowed; a target is checked only when one is given.
            if (_target != null && !CallStateEx.IsInCall(_target.CallState))
            {
                LogManager.LogWithCode(_logger, 70033, "Cannot prepare attended transfer. Target call is in invalid state:" + _target.CallState.ToString());
                OnFinished();
                return false;
            }

            // If a transfer is already flagged on this refer manager, the task ends quietly
            // without a log entry.
            if (ReferManager.TransferParams.Transferring)
            {
                OnFinished();
                return false;
            }

            // The flag is set before the hold is sent, so a second prepare task on the same refer
            // manager stops at the check above. StateBeforeTransfer keeps the state the call had
            // before.
            ReferManager.TransferParams.Transferring = true;
            ReferManager.TransferParams.StateBeforeTransfer = Call.CallState;

            // InternalHold is set only on this path, where the task sends the hold itself. The
            // request is stored in the call's RequestContainer under the id from Init before Start
            // is called. Transferring is set when the request raises Finished.
            if (Call.CallState != CallState.LocalHeld && Call.CallState != CallState.InactiveHeld)
            {
                ReferManager.TransferParams.InternalHold = true;
                var request = _inviteManager.CreateHold();
                request.Finished += (sender, e) =>
                {
                    OnSuccess();
                };

                var id = request.Init();
                Call.RequestContainer.Add(id, request);
                request.Start();
                return true;
            }

            OnSuccess();
            return true;
        }

        private void OnSuccess()
        {
            Call.CallStateManager.SetState(CallState.Transferring, 0, "Transferring", true);
            OnFinished();
        }
    }
}
