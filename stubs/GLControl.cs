// Stand-in for the OpenTK.GLControl package, which the NuGet registry here does not serve.
// It holds only the members MainWindow calls and hands the work to OpenTK 2.0's own API:
// a GraphicsContext on this control's window (Windows only, as WPF is).
using OpenTK.Graphics;
using OpenTK.Platform;

namespace OpenTK
{
    public class GLControl : System.Windows.Forms.UserControl
    {
        private readonly GraphicsMode mode;
        private readonly int major;
        private readonly int minor;
        private readonly GraphicsContextFlags flags;
        private IWindowInfo window;
        private GraphicsContext context;

        public GLControl(GraphicsMode _Mode, int _Major, int _Minor, GraphicsContextFlags _Flags)
        {
            mode = _Mode;
            major = _Major;
            minor = _Minor;
            flags = _Flags;
        }

        public void MakeCurrent()
        {
            // The context is created on first use, once the control has a window handle.
            if (context == null)
            {
                window = Utilities.CreateWindowsWindowInfo(Handle);
                context = new GraphicsContext(mode, window, major, minor, flags);
                context.LoadAll();
            }
            context.MakeCurrent(window);
        }

        public void SwapBuffers()
        {
            context.SwapBuffers();
        }
    }
}
