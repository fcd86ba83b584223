// Stand-in for WPF's PresentationFramework.dll, for the tests under Mono only (Windows loads the
// real one from the GAC). Mono cannot set up a class whose virtual method names a type it cannot
// load, and the mask layers' Draw(Canvas, double) does; this names the type so the layers load.
// Draw is never called here: nothing is drawn or faked.
namespace System.Windows.Controls {
    public class Canvas {
    }
}
