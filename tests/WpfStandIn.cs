// Test stand-in for the three WPF types that AIService and OnlineService call, which don't load
// here: the dispatcher runs the action at once, and a message box shows nothing.
namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; } = new();
        public Dispatcher Dispatcher { get; } = new();
    }

    public class Dispatcher
    {
        public void Invoke(Action action) => action();
    }

    public static class MessageBox
    {
        public static void Show(string text) { }
    }
}
