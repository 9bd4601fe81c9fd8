// Stands in for the phone: starts BradaVio's App, fires each page's Appearing and Disappearing,
// answers its alerts, and turns one command a line into touches and typing on its screens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    public class Phone
    {
        readonly UiThread ui = new UiThread();
        readonly TextWriter output;
        Page visible;

        BradaVio.App App { get; set; }

        public Phone(TextWriter output)
        {
            this.output = output;
            ui.Crashed = e => output.WriteLine("crash: " + e.Message);
            ui.AfterEach = UpdateVisible;
        }

        /// <summary>Starts the app as a phone does, and runs it until the first screen settles.</summary>
        public void Start()
        {
            SynchronizationContext.SetSynchronizationContext(ui);
            Device.PlatformServices = new Services(ui);
            Device.Info = new Screen();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesStore());
            Ticker.SetDefault(null);
            MessagingCenter.Unsubscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName, Alert);
            var home = Environment.GetEnvironmentVariable("HOME");
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            ui.Post(_ =>
            {
                App = new BradaVio.App();
                App.SendStart();
                UpdateVisible();
            }, null);
            Settle();
        }

        /// <summary>
        /// Posted work runs only inside Pump, so between commands the app stands still and its
        /// timer callbacks wait in the queue; on a phone the UI thread runs on its own.
        /// </summary>
        void Settle(int quietMs = 200) => ui.Pump(quietMs, 60000);

        void Alert(Page page, AlertArguments alert)
        {
            output.WriteLine("alert: " + alert.Title + ": " + alert.Message + " [" + string.Join("/", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)) + "]");
            // Every alert is answered at once: with its accept button when it has one, otherwise
            // with cancel. A phone waits for the user to choose.
            ui.Post(_ => alert.SetResult(alert.Accept != null), null);
        }

        /// <summary>The page on top: the last modal, else the main page, inside its navigation.</summary>
        Page Visible
        {
            get
            {
                if (App?.MainPage == null) return null;
                var modals = App.MainPage.Navigation.ModalStack;
                var page = modals.Count > 0 ? modals[modals.Count - 1] : App.MainPage;
                while (page is NavigationPage nav && nav.CurrentPage != null) page = nav.CurrentPage;
                return page;
            }
        }

        void UpdateVisible()
        {
            var now = Visible;
            if (now == visible) return;
            var before = visible;
            visible = now;
            before?.SendDisappearing();
            if (now == null) return;
            // Here nothing else marks the page and its parents as platform-enabled; on a phone
            // their renderers do this.
            for (Element e = now; e is VisualElement v; e = e.Parent) v.IsPlatformEnabled = true;
            now.SendAppearing();
        }

        /// <summary>Runs one command line; false for quit.</summary>
        public bool Run(string line)
        {
            var words = line.Trim().Split(' ', 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var arg = rest.Split(' ', 2);
            var name = arg[0];
            var value = arg.Length > 1 ? arg[1] : "";
            try
            {
                switch (words[0])
                {
                    case "": return true;
                    case "quit": return false;
                    case "show": Show(); return true;
                    case "wait": ui.Pump(int.MaxValue, (int)(double.Parse(rest, CultureInfo.InvariantCulture) * 1000)); return true;
                    case "back": OnUi(Back); break;
                    case "tap": OnUi(() => Tap(rest)); break;
                    // Text changes in one step, so TextChanged fires once, and Completed, Focused
                    // and Unfocused, which a keyboard would raise, do not fire.
                    case "type": OnUi(() => Find<InputView>(name).Text = value); break;
                    case "pick": OnUi(() => Pick(Find<Picker>(name), value)); break;
                    case "toggle": OnUi(() => Find<Switch>(name).IsToggled = value == "on"); break;
                    case "time": OnUi(() => Find<TimePicker>(name).Time = TimeSpan.ParseExact(value, "hh\\:mm", CultureInfo.InvariantCulture)); break;
                    case "date": OnUi(() => Find<DatePicker>(name).Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                    case "select": OnUi(() => Select(Find<ListView>(name), int.Parse(value))); break;
                    case "refresh": OnUi(() => Find<ListView>(name).SendRefreshing()); break;
                    default: output.WriteLine("error: unknown command " + words[0]); return true;
                }
            }
            catch (Exception e)
            {
                output.WriteLine("error: " + e.Message);
            }
            return true;
        }

        void OnUi(Action action)
        {
            Exception failed = null;
            ui.Post(_ => { try { action(); } catch (Exception e) { failed = e; } }, null);
            Settle();
            if (failed != null) output.WriteLine("error: " + failed.Message);
        }

        void Back()
        {
            var modals = App.MainPage.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    App.MainPage.Navigation.PopModalAsync();
            }
            else if (!App.MainPage.SendBackButtonPressed())
                output.WriteLine("(the app goes to the background)");
        }

        void Tap(string name)
        {
            var item = Visible.ToolbarItems.FirstOrDefault(t => t.Text == name);
            if (item != null)
            {
                ((IMenuItemController)item).Activate();
                return;
            }
            var button = Views(Visible).OfType<Button>().FirstOrDefault(b => b.Text == name) ?? Find<Button>(name);
            if (!button.IsEnabled) throw new InvalidOperationException(name + " is disabled");
            button.SendClicked();
        }

        static void Pick(Picker picker, string item)
        {
            picker.SelectedItem = Items(picker).FirstOrDefault(i => i.ToString() == item) ?? throw new ArgumentException("no item " + item);
        }

        static void Select(ListView list, int row)
        {
            // Only ItemSelected follows, and only when the row differs from the current selection;
            // a finger's tap would also raise ItemTapped.
            list.SelectedItem = list.ItemsSource.Cast<object>().ElementAt(row);
        }

        /// <summary>A view of the visible page by its x:Name, else by its kind.</summary>
        T Find<T>(string name) where T : class
        {
            var page = Visible;
            var views = Views(page).ToList();
            var named = Names(page).Where(n => n.Value == name).Select(n => n.Key).OfType<T>().FirstOrDefault(v => views.Contains(v as Element));
            return named ?? views.OfType<T>().FirstOrDefault(v => v.GetType().Name == name) ?? throw new ArgumentException("no " + typeof(T).Name + " " + name + " on this screen");
        }

        /// <summary>The x:Names of a page: the fields that its XAML generated.</summary>
        static Dictionary<object, string> Names(Page page)
        {
            var names = new Dictionary<object, string>();
            if (page == null) return names;
            foreach (var field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                if (field.GetCustomAttribute<System.CodeDom.Compiler.GeneratedCodeAttribute>() != null && field.GetValue(page) is Element e)
                    names[e] = field.Name;
            return names;
        }

        /// <summary>The visible views of a page, in order, with the cells of its tables.</summary>
        static IEnumerable<Element> Views(Element element)
        {
            if (element is VisualElement v && !v.IsVisible) yield break;
            if (element is Cell || element is View) yield return element;
            IEnumerable<Element> children = element switch
            {
                ContentPage p => new[] { p.Content },
                TableView t => t.Root.SelectMany(section => section),
                ViewCell c => new[] { c.View },
                ListView _ => new Element[0],
                Layout l => l.Children,
                _ => new Element[0]
            };
            foreach (var child in children.Where(c => c != null))
                foreach (var view in Views(child))
                    yield return view;
        }

        void Show()
        {
            var page = Visible;
            if (page == null) { output.WriteLine("(no page)"); return; }
            var names = Names(page);
            output.WriteLine("== " + (page.Title ?? page.GetType().Name) + string.Concat(page.ToolbarItems.Select(t => " [" + t.Text + "]")));
            foreach (var view in Views(page))
            {
                var text = Describe(view);
                if (text == null) continue;
                var name = names.TryGetValue(view, out var n) ? " " + n : "";
                var off = view is VisualElement ve && !ve.IsEnabled || view is Cell c && !c.IsEnabled ? " (disabled)" : "";
                output.WriteLine(view.GetType().Name + name + ": " + OneLine(text) + off);
                if (view is ListView list)
                    Rows(list);
            }
        }

        static string Describe(Element view) => view switch
        {
            Label l => l.Text ?? "",
            SearchBar s => Quote(s.Text) + " (" + s.Placeholder + ")",
            Xamarin.Forms.Entry e => (e.IsPassword && !string.IsNullOrEmpty(e.Text) ? "\"***\"" : Quote(e.Text)) + " (" + e.Placeholder + ")",
            Editor e => Quote(e.Text),
            Picker p => (p.Title ?? "") + " [" + string.Join(", ", Items(p).Select(i => i.ToString())) + "] = " + (p.SelectedItem?.ToString() ?? "(none)"),
            Switch s => s.IsToggled ? "on" : "off",
            TimePicker t => t.Time.ToString("hh\\:mm"),
            DatePicker d => d.Date.ToString("yyyy-MM-dd"),
            Button b => b.Text,
            ListView l => (l.ItemsSource?.Cast<object>().Count() ?? 0) + " rows",
            EntryCell e => e.Label + " = " + Quote(e.Text),
            TextCell t => t.Text,
            _ => null
        };

        static string Quote(string text) => "\"" + text + "\"";

        static IEnumerable<object> Items(Picker picker) => picker.ItemsSource?.Cast<object>() ?? picker.Items;

        /// <summary>A text's lines on one line, joined by " / ".</summary>
        static string OneLine(string text) => text.Replace("\r", "").Replace("\n", " / ");

        void Rows(ListView list)
        {
            var row = 0;
            foreach (var item in list.ItemsSource?.Cast<object>() ?? new object[0])
            {
                var cell = (Cell)list.ItemTemplate.CreateContent();
                cell.BindingContext = item;
                var labels = Views(cell).OfType<Label>().Select(l => OneLine(l.Text ?? "").Trim(' ', '/'));
                output.WriteLine("  [" + row++ + "] " + string.Join(" | ", labels));
            }
        }
    }
}
