using System;
using Sage.PL.App.Interfaces.Links;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Link client that a form hands to an operation ("LinkClient") when a drop-down or an
    /// operation opens another form to pick a value; the pick comes back to the use action without
    /// touching the owner's own client link.
    /// </summary>
    public class AnonymousLink : ILinkClient, IDisposable
    {
        RendererControlViewModel owner;
        ILinkClientProxy link;
        Action<UseLinkData> useAction;
        int operationLock;

        public AnonymousLink(RendererControlViewModel owner)
        {
            this.owner = owner;
        }

        bool OperationEnabled => owner != null && !owner.ClosingFrameLock && operationLock == 0;

        public void Client_SetLink(ILinkClientProxy control)
        {
            // The old link is ended under the lock, so its Client_CloseLink callback does not
            // activate the owner.
            operationLock++;
            try
            {
                link?.EndLink(owner?.ClosingFrameLock ?? true);
                link = control;
            }
            finally
            {
                operationLock--;
            }
        }

        public void Client_CloseLink(bool activateFrame)
        {
            useAction = null;
            link = null;
            if (activateFrame && OperationEnabled)
            {
                owner.ActivateFromLink();
            }
        }

        public void Client_UseLink(UseLinkData data)
        {
            if (!OperationEnabled)
            {
                return;
            }
            operationLock++;
            try
            {
                useAction?.Invoke(data);
            }
            finally
            {
                operationLock--;
            }
        }

        public void Client_SetUseAction(Action<UseLinkData> action)
        {
            useAction = action;
        }

        public void Dispose()
        {
            var old = link;
            link = null;
            useAction = null;
            old?.EndLink(true);
            owner = null;
        }
    }
}
