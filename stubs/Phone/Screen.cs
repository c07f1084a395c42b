// Part of the phone stand-in: what a renderer would draw, written as text.
using System.Reflection;
using Xamarin.Forms;

namespace Phone
{
    static class Screen
    {
        /// <summary>The visible views of a page or view, in the order they are laid out.</summary>
        public static IEnumerable<Element> Views(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            IEnumerable<Element> children;
            switch (element)
            {
                case ContentPage page: children = new[] { page.Content }; break;
                case ScrollView scroll: children = new[] { scroll.Content }; break;
                case ContentView content: children = new[] { content.Content }; break;
                case Layout<View> layout: children = layout.Children; break;
                case ListView list: children = new[] { list.HeaderElement, list.FooterElement }; break;
                default: children = Enumerable.Empty<Element>(); break;
            }
            foreach (var child in children)
                foreach (var view in Views(child))
                    yield return view;
        }

        /// <summary>The x:Name of a view: the page's field that the XAML build generated for it.</summary>
        public static string NameOf(Page page, Element view) =>
            page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(f => typeof(Element).IsAssignableFrom(f.FieldType) && ReferenceEquals(f.GetValue(page), view))?.Name;

        static string State(Element view)
        {
            switch (view)
            {
                case Label label: return label.Text ?? "";
                case InputView input when input is Entry || input is Editor || input is SearchBar: return input.Text ?? "";
                case Switch toggle: return toggle.IsToggled ? "on" : "off";
                case Button button: return (button.Text ?? "") + (button.IsEnabled ? "" : " [disabled]");
                case Picker picker: return picker.SelectedItem?.ToString() ?? "";
                case DatePicker date: return date.Date.ToString("yyyy-MM-dd");
                case ActivityIndicator busy: return busy.IsRunning ? "running" : "stopped";
                default: return null;
            }
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell text: return string.Join(" ", new[] { text.Text, text.Detail }.Where(t => !string.IsNullOrWhiteSpace(t)));
                case ViewCell view:
                    return string.Join(" ", Views(view.View).Select(v => v is Label l ? l.Text : v is Button b ? b.Text : null)
                        .Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()));
                default: return "";
            }
        }

        public static void Print(Page page, Action<string> print)
        {
            print($"PAGE {page.GetType().Name} \"{page.Title}\"");
            if (page.ToolbarItems.Count > 0)
                print("TOOLBAR " + string.Join(" | ", page.ToolbarItems.Select(t => t.Text)));
            foreach (var view in Views(page))
            {
                var name = NameOf(page, view);
                var state = State(view);
                if (name != null && state != null)
                    print($"{name} = {state}");
                if (view is ListView list)
                    for (int i = 0; i < list.TemplatedItems.Count; i++)
                        print($"ROW {i + 1}: {CellText(list.TemplatedItems[i])}");
            }
        }
    }
}
