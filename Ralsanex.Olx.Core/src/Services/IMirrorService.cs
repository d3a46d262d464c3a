/*
 * Combines a status check, a VNC server toggle, PIN generation and storage, a PIN view shown
 * against an IView, and shutdown.
 */
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.Olx.Core.Services
{
    public interface IMirrorService
    {
        bool IsUp();

        void FlipVncServerRunning();

        string GeneratePin();

        string PIN { get; set; }

        void ShowMirrorPinView(IView view);

        void MirrorStatusChanged();

        void ShutDownMirror();
    }
}
