// Stand-in for Android as the host of the app: it starts App the way Android does, shows the page
// on top as text, and passes on taps, typing, answers to alerts and the device inputs (camera,
// GPS, network, location permission) that the plugin stand-ins in stubs/Plugins hand to the app.
using System.Globalization;
using System.Reflection;
using System.Text;
using BelnoLin;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    /// <summary>
    /// One phone running the app. Run takes one command line and gives back what the phone printed.
    /// </summary>
    public class Phone : IDisposable
    {
        readonly UiThread ui;
        readonly StringBuilder output = new StringBuilder();
        readonly List<object> dialogs = new List<object>();
        readonly object subscriber = new object();
        readonly TimeSpan bound;
        Application app;

        public Phone(string apiUrl, string propertiesPath, double boundSeconds = 15)
        {
            bound = TimeSpan.FromSeconds(boundSeconds);
            Constants.apiUrl = apiUrl;
            CrossConnectivity.Current.IsConnected = true;
            CrossPermissions.Current.Status = PermissionStatus.Granted;
            CrossGeolocator.Current.Position = null;
            CrossMedia.Current.PhotoPath = null;

            ui = new UiThread(Crashed);
            Device.PlatformServices = new PlatformServices(ui, Print);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(propertiesPath));

            ui.Send(_ =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, alert) =>
                {
                    dialogs.Add(alert);
                    Print($"ALERT {alert.Title}: {alert.Message} [{string.Join("/", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}]");
                });
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, sheet) =>
                {
                    dialogs.Add(sheet);
                    Print($"SHEET {sheet.Title}: [{string.Join(" | ", SheetButtons(sheet))}]");
                });
                app = new App();
                app.ModalPushed += (s, e) => Shown(e.Modal, Below(e.Modal));
                app.ModalPopped += (s, e) => Shown(Top(), e.Modal);
                if (app.MainPage is NavigationPage navigation)
                {
                    navigation.Pushed += (s, e) => Shown(e.Page, Below(e.Page));
                    navigation.Popped += (s, e) => Shown(Top(), e.Page);
                    navigation.PoppedToRoot += (s, e) => Shown(Top(), e.Page);
                }
                Top().IsPlatformEnabled = true;
                Shown(app.MainPage, null);
            }, null);
            WaitIdle();
        }

        /// <summary>Runs one command and answers the echoed command and what it printed.</summary>
        public string Run(string line)
        {
            Print("> " + line);
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0)
            {
                var command = words[0];
                var rest = words.Length > 1 ? words[1] : "";
                ui.Send(_ =>
                {
                    try { Execute(command, rest); }
                    catch (Exception e) { Crashed(e); }
                }, null);
                WaitIdle();
            }
            return Output();
        }

        /// <summary>What the phone printed since the last call.</summary>
        public string Output()
        {
            lock (output)
            {
                var text = output.ToString();
                output.Clear();
                return text;
            }
        }

        public void Dispose()
        {
            ui.Send(_ =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
            }, null);
            ui.Stop();
            Application.Current = null;
        }

        void Print(string text)
        {
            lock (output) output.AppendLine(text);
        }

        // What would end the app on Android: printed, and the phone goes on.
        void Crashed(Exception e)
        {
            while ((e is TargetInvocationException || e is TypeInitializationException) && e.InnerException != null) e = e.InnerException;
            Print("CRASH " + e.GetType().Name + ": " + e.Message);
        }

        void WaitIdle()
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Idle must hold for a moment, so work that hops threads between two posts is not missed.
            int quiet = 0;
            while (quiet < 3)
            {
                if (watch.Elapsed > bound)
                {
                    Print("(still busy, reading on)");
                    return;
                }
                Thread.Sleep(10);
                quiet = ui.IsIdle || dialogs.Count > 0 ? quiet + 1 : 0;
            }
        }

        // ---- pages ----

        Page Top()
        {
            Page top = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            while (top is IPageContainer<Page> container && container.CurrentPage != null)
                top = container.CurrentPage;
            return top;
        }

        Page Below(Page page)
        {
            var modals = app.MainPage.Navigation.ModalStack;
            int i = modals.ToList().IndexOf(page);
            if (i > 0) return modals[i - 1];
            if (i == 0) return app.MainPage is IPageContainer<Page> c ? c.CurrentPage : app.MainPage;
            var stack = app.MainPage.Navigation.NavigationStack;
            return stack.Count > 1 ? stack[stack.Count - 2] : null;
        }

        /// <summary>What a renderer does when a page comes on top: the covered page disappears, the new one appears.</summary>
        void Shown(Page top, Page covered)
        {
            covered?.SendDisappearing();
            if (top == null) return;
            // Android's renderer sets IsPlatformEnabled when it builds a page's native view. No
            // renderer exists here, so the flag is set by hand on the root and the new top page
            // before Appearing is sent.
            app.MainPage.IsPlatformEnabled = true;
            top.IsPlatformEnabled = true;
            // Android sends Appearing from the renderer once the native view is attached. Here it
            // is sent at once, on the UI thread, from inside the push or pop event.
            top.SendAppearing();
        }

        // ---- commands ----

        void Execute(string command, string rest)
        {
            var page = Top();
            var args = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string name = args.Length > 0 ? args[0] : "", value = args.Length > 1 ? args[1] : "";
            switch (command)
            {
                case "screen":
                    Screen.Print(page, Print);
                    break;
                case "type":
                    var input = Named<InputView>(page, name) as InputView;
                    if (input != null) input.Text = value;
                    break;
                case "toggle":
                    if (Named<Switch>(page, name) is Switch toggle) toggle.IsToggled = value == "on";
                    break;
                case "pick":
                    if (Named<Picker>(page, name) is Picker picker)
                    {
                        if (picker.Items.Contains(value)) picker.SelectedIndex = picker.Items.IndexOf(value);
                        else Print($"no item \"{value}\" in Picker {name}");
                    }
                    break;
                case "date":
                    if (Named<DatePicker>(page, name) is DatePicker datePicker)
                        datePicker.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case "tap":
                    Tap(page, rest);
                    break;
                case "search":
                    if (Named<SearchBar>(page, name) is SearchBar searchBar) ((ISearchBarController)searchBar).OnSearchButtonPressed();
                    break;
                case "row":
                    Row(page, name, value);
                    break;
                case "back":
                    if (dialogs.Count > 0) Answer(dialogs.Last() is AlertArguments alert ? alert.Cancel : ((ActionSheetArguments)dialogs.Last()).Cancel);
                    else if (app.MainPage.Navigation.ModalStack.Count > 0) app.MainPage.Navigation.PopModalAsync();
                    else if (app.MainPage.Navigation.NavigationStack.Count > 1) app.MainPage.Navigation.PopAsync();
                    else Print("nothing to go back to");
                    break;
                case "answer":
                    Answer(rest);
                    break;
                case "scan":
                    if (!(page is ZXingScannerPage scanner)) Print("no scanner page on top");
                    else if (!scanner.RaiseScanResult(rest)) Print("the scanner is not scanning");
                    break;
                case "gps":
                    var parts = rest.Split(',');
                    CrossGeolocator.Current.Position = rest == "off" ? null : new Position
                    {
                        Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                        Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                    };
                    break;
                case "photo":
                    CrossMedia.Current.PhotoPath = rest == "none" ? null : Path.GetFullPath(rest);
                    break;
                case "permission":
                    CrossPermissions.Current.Status = rest == "granted" ? PermissionStatus.Granted : PermissionStatus.Denied;
                    break;
                case "online":
                case "offline":
                    CrossConnectivity.Current.IsConnected = command == "online";
                    break;
                case "quit":
                    break;
                default:
                    Print("unknown command " + command);
                    break;
            }
        }

        Element Named<T>(Page page, string name)
        {
            var found = Screen.Views(page).FirstOrDefault(v => v is T && Screen.NameOf(page, v) == name);
            if (found == null) Print($"no {typeof(T).Name} named {name} on the page");
            return found;
        }

        void Tap(Page page, string name)
        {
            var button = Screen.Views(page).OfType<Button>().FirstOrDefault(b => Screen.NameOf(page, b) == name || b.Text?.Trim() == name);
            if (button != null)
            {
                if (button.IsEnabled) ((IButtonController)button).SendClicked();
                else Print($"button {name} is disabled");
                return;
            }
            var item = page.ToolbarItems.FirstOrDefault(t => t.Text == name);
            if (item != null) ((IMenuItemController)item).Activate();
            else Print($"no button or toolbar item {name} on the page");
        }

        void Row(Page page, string number, string text)
        {
            var list = Screen.Views(page).OfType<ListView>().FirstOrDefault();
            if (list == null || !int.TryParse(number, out int n) || n < 1 || n > list.TemplatedItems.Count)
            {
                Print($"no row {number} on the page");
                return;
            }
            var cell = list.TemplatedItems[n - 1];
            if (text == "")
            {
                list.NotifyRowTapped(n - 1, cell);
                return;
            }
            var button = cell is ViewCell viewCell ? Screen.Views(viewCell.View).OfType<Button>().FirstOrDefault(b => b.Text?.Trim() == text) : null;
            if (button != null) ((IButtonController)button).SendClicked();
            else Print($"no button {text} in row {n}");
        }

        static IEnumerable<string> SheetButtons(ActionSheetArguments sheet) =>
            new[] { sheet.Destruction }.Concat(sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Cancel }).Where(b => b != null);

        void Answer(string text)
        {
            // The newest dialog is the one on top.
            var dialog = dialogs.LastOrDefault();
            if (dialog is AlertArguments alert && (text == alert.Accept || text == alert.Cancel))
            {
                dialogs.Remove(alert);
                alert.SetResult(text == alert.Accept);
            }
            else if (dialog is ActionSheetArguments sheet && SheetButtons(sheet).Contains(text))
            {
                dialogs.Remove(sheet);
                sheet.SetResult(text);
            }
            else Print(dialog == null ? "no alert is open" : $"the open alert has no button {text}");
        }
    }
}
