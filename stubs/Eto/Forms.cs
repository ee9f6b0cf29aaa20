// Stand-in for Eto.Forms, Rhino's UI toolkit, which no registry here serves. It is headless and
// draws nothing: controls keep their values and raise their events, Form.Show() puts the form into
// Application.Instance.Windows and Close() takes it out, MessageBox.Show writes to standard output.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Eto.Forms
{
    public abstract class Control
    {
    }

    public abstract class Container : Control
    {
        public abstract IEnumerable<Control> Controls { get; }

        /// <summary>All descendant controls.</summary>
        public IEnumerable<Control> Children =>
            Controls.SelectMany(c => c is Container container ? container.Children.Prepend(c) : new[] { c });
    }

    public class Panel : Container
    {
        public Control Content { get; set; }

        public override IEnumerable<Control> Controls => Content == null ? new Control[0] : new[] { Content };
    }

    public abstract class Window : Panel
    {
        public string Title { get; set; }

        public Window Owner { get; set; }

        public void Close() => Application.Instance.OpenWindows.Remove(this);
    }

    public class Form : Window
    {
        public void Show()
        {
            if (!Application.Instance.OpenWindows.Contains(this))
                Application.Instance.OpenWindows.Add(this);
        }
    }

    public class Application
    {
        public static Application Instance { get; } = new Application();

        internal readonly List<Window> OpenWindows = new List<Window>();

        public IEnumerable<Window> Windows => OpenWindows;
    }

    public abstract class TextControl : Control
    {
        public string Text { get; set; }
    }

    public class Label : TextControl
    {
    }

    public class TextBox : TextControl
    {
    }

    public class Button : TextControl
    {
        public event EventHandler<EventArgs> Click;

        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class StackLayoutItem
    {
        public Control Control { get; set; }

        public static implicit operator StackLayoutItem(Control control) => new StackLayoutItem { Control = control };
    }

    public class StackLayout : Container
    {
        public Collection<StackLayoutItem> Items { get; } = new Collection<StackLayoutItem>();

        public override IEnumerable<Control> Controls => Items.Select(item => item.Control);
    }

    public enum MessageBoxType
    {
        Warning,
        Error
    }

    public static class MessageBox
    {
        /// <summary>
        /// This stub writes the text and its type to standard output and returns nothing, unlike
        /// Eto, whose MessageBox.Show opens a modal box and returns a DialogResult.
        /// </summary>
        public static void Show(Control parent, string text, MessageBoxType type) =>
            Console.WriteLine($"[{type}] {text}");
    }
}
