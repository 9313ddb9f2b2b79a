// Stands in for the phone's screen and touch: what the renderers draw, printed as text lines, and
// the user's plain commands (taps, list rows, back, menu, tabs, dates, sleep) and devices (camera,
// Bluetooth radio, network).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    public sealed partial class PhoneSession
    {
        /// <summary>Something on the screen the user can name in a command.</summary>
        sealed class Target
        {
            public Element Element;
            public string[] Keys;
            public ListView List;
            public int Row = -1;
            public Cell Cell;
        }

        const string Help = @"commands (names and texts match case-insensitively; rows and tabs count from 0):
  tap <name or text>       tap a button, image, label, switch, toolbar item, tab or list row
  select <row text|index>  select a list row (select <list name> <index> for another list)
  action <row> <action>    a list row's context action (long press), e.g. action 0 Delete
  refresh                  pull the visible list to refresh
  back                     the back button
  menu                     open the side menu
  tab <index|title>        switch tab
  date <yyyy-MM-dd>        pick a date in the visible date picker
  sleep, resume            the app goes to the background / comes back
  qr <text>                show the camera a QR code
  beacon <name> <rssi>     a Bluetooth beacon near the phone, e.g. beacon SM0001 -40
  network off|on           the phone's network
  flip                     the flip button of the visible web view
  screen, help, quit";

        /// <summary>
        /// The screen: "== title ==" (with (modal), (menu), (offline)), the tabs with the current one
        /// in brackets, the toolbar, then one line per visible view in order ("kind #name: text");
        /// list rows as "  index: texts | ..." through their templates, and the rows' context actions.
        /// </summary>
        string Render(out List<Target> targets)
        {
            targets = new List<Target>();
            if (app == null)
            {
                return "";
            }
            if (asleep)
            {
                return "== home screen (the app sleeps) ==";
            }
            var lines = new List<string>();
            var chain = Chain();
            var top = chain.Last();
            var flyout = chain.OfType<FlyoutPage>().LastOrDefault();
            bool menu = flyout != null && flyout.IsPresented && chain.Contains(flyout.Flyout);
            lines.Add("== " + (string.IsNullOrEmpty(top.Title) ? top.GetType().Name : top.Title) + " =="
                + (modals.Stack.Count > 0 ? " (modal)" : "") + (menu ? " (menu)" : "")
                + (Plugin.Connectivity.CrossConnectivity.Current.IsConnected ? "" : " (offline)"));
            var tabbed = chain.OfType<TabbedPage>().LastOrDefault();
            if (tabbed != null && !menu)
            {
                lines.Add("tabs: " + string.Join(" | ", tabbed.Children.Select(c => c == tabbed.CurrentPage ? "[" + c.Title + "]" : c.Title)));
                targets.AddRange(tabbed.Children.Select(c => new Target { Element = c, Keys = new[] { c.Title } }));
            }
            var navigation = chain.OfType<NavigationPage>().LastOrDefault();
            if (navigation != null && !menu && NavigationPage.GetHasNavigationBar(navigation.CurrentPage))
            {
                var items = chain.Skip(chain.IndexOf(navigation)).SelectMany(p => p.ToolbarItems).ToList();
                if (items.Count > 0)
                {
                    lines.Add("toolbar: " + string.Join(" | ", items.Select(i => string.IsNullOrEmpty(i.Text) ? "[" + File(i.IconImageSource) + "]" : i.Text)));
                    targets.AddRange(items.Select(i => new Target { Element = i, Keys = new[] { i.Text, i.StyleId, File(i.IconImageSource) } }));
                }
            }
            foreach (var view in top.LogicalChildren.OfType<View>())
            {
                Walk(view, lines, targets, null, false);
            }
            var collapsed = new List<string>();
            for (int i = 0; i < lines.Count; i++)
            {
                int same = 1;
                while (i + 1 < lines.Count && lines[i + 1] == lines[i])
                {
                    same++;
                    i++;
                }
                collapsed.Add(same > 1 ? lines[i] + " x" + same : lines[i]);
            }
            return string.Join("\n", collapsed);
        }

        /// <summary>
        /// One view and what it holds. On a page each shown view is a line "kind #name: text"; in a list
        /// row (parts) only its text. The row, if any, goes with the view's target.
        /// </summary>
        void Walk(View view, List<string> lines, List<Target> targets, Target row, bool parts)
        {
            if (!view.IsVisible || view.Opacity <= 0)
            {
                return;
            }
            string name = string.IsNullOrEmpty(view.StyleId) ? "" : " #" + view.StyleId;
            string kind = null, text = null;
            var keys = new List<string> { view.StyleId };
            switch (view)
            {
                case Label label:
                    kind = "label";
                    text = label.FormattedText?.ToString() ?? label.Text;
                    name = "";
                    break;
                case Button button:
                    kind = "button";
                    text = string.IsNullOrEmpty(button.Text) ? "[" + File(button.ImageSource) + "]" : button.Text;
                    name = string.IsNullOrEmpty(button.Text) ? name : "";
                    keys.Add(File(button.ImageSource));
                    break;
                case ImageButton imageButton:
                    kind = "button";
                    text = "[" + File(imageButton.Source) + "]";
                    keys.Add(File(imageButton.Source));
                    break;
                case Image image:
                    kind = "image";
                    text = File(image.Source);
                    break;
                case Entry entry:
                    kind = "entry";
                    text = string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : entry.Text;
                    break;
                case Editor editor:
                    kind = "editor";
                    text = editor.Text ?? "";
                    break;
                case Switch toggle:
                    kind = "switch";
                    text = toggle.IsToggled ? "on" : "off";
                    break;
                case CheckBox check:
                    kind = "check";
                    text = check.IsChecked ? "on" : "off";
                    break;
                case DatePicker date:
                    kind = "date";
                    text = date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case WebView web:
                    kind = "web";
                    text = web.Source is UrlWebViewSource url ? "url " + url.Url
                        : web.Source is HtmlWebViewSource html ? "html " + string.Join(" ", Printer.ImageFiles(html.Html)) : "blank";
                    break;
                case ActivityIndicator indicator:
                    kind = indicator.IsRunning ? "busy" : null;
                    break;
                case ZXingScannerView scanner:
                    kind = "camera";
                    text = scanner.IsScanning ? "scanning" : "off";
                    break;
                case CarouselView carousel:
                    kind = "carousel";
                    text = Carousel(carousel);
                    break;
                case ListView list:
                    List(list, name, lines, targets);
                    return;
            }
            text = text == null ? null : Regex.Replace(text, @"\s*\n\s*", " ");
            if (text != null && kind != "label" && kind != "busy")
            {
                keys.Add(text);
                keys.Add(Path.GetFileNameWithoutExtension(text));
            }
            else if (text != null)
            {
                keys.Add(text);
            }
            targets.Add(new Target { Element = view, Keys = keys.Where(k => !string.IsNullOrEmpty(k)).ToArray(), List = row?.List, Row = row?.Row ?? -1, Cell = row?.Cell });
            if (kind == null)
            {
                foreach (var child in view.LogicalChildren.OfType<View>())
                {
                    Walk(child, lines, targets, row, parts);
                }
            }
            else if (parts)
            {
                if (!string.IsNullOrEmpty(text) || kind == "busy")
                {
                    lines.Add(text ?? kind);
                }
            }
            else if (kind == "busy" || (kind != "label" && kind != "image") || !string.IsNullOrEmpty(text))
            {
                lines.Add(kind + name + (text == null ? "" : ": " + text)
                    + (view.IsEnabled ? "" : " (disabled)") + (view.Opacity < 0.5 ? " (faded)" : ""));
            }
        }

        /// <summary>A list: its header, one line per row through the item template, the rows' context actions, its footer.</summary>
        void List(ListView list, string name, List<string> lines, List<Target> targets)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            lines.Add("list" + name + (list.IsRefreshing ? " (refreshing)" : "") + ":" + (cells.Count == 0 ? " empty" : ""));
            targets.Add(new Target { Element = list, Keys = new[] { list.StyleId } });
            var controller = (IListViewController)list;
            if (controller.HeaderElement is View header)
            {
                Walk(header, lines, targets, null, false);
            }
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                var row = new Target { Element = cell, List = list, Row = i, Cell = cell };
                var texts = new List<string>();
                switch (cell)
                {
                    case ViewCell viewCell when viewCell.View != null:
                        Walk(viewCell.View, texts, targets, row, true);
                        break;
                    case TextCell textCell:
                        texts.Add(File((textCell as ImageCell)?.ImageSource));
                        texts.Add(textCell.Text);
                        texts.Add(textCell.Detail);
                        break;
                    case SwitchCell switchCell:
                        texts.Add(switchCell.Text);
                        texts.Add(switchCell.On ? "on" : "off");
                        break;
                    case EntryCell entryCell:
                        texts.Add(entryCell.Label);
                        texts.Add(entryCell.Text);
                        break;
                }
                texts.RemoveAll(string.IsNullOrEmpty);
                row.Keys = texts.Append(string.Join(" | ", texts)).ToArray();
                targets.Add(row);
                lines.Add("  " + i + ": " + string.Join(" | ", texts));
            }
            var actions = cells.FirstOrDefault(c => c.HasContextActions)?.ContextActions;
            if (actions != null)
            {
                lines.Add("  actions: " + string.Join(" | ", actions.Select(a => a.Text)));
            }
            if (controller.FooterElement is View footer)
            {
                Walk(footer, lines, targets, null, false);
            }
        }

        /// <summary>"position/count" and the current item through the item template.</summary>
        string Carousel(CarouselView carousel)
        {
            var items = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var text = (carousel.Position + 1) + "/" + items.Count;
            if (carousel.Position >= 0 && carousel.Position < items.Count && carousel.ItemTemplate != null)
            {
                var item = items[carousel.Position];
                var template = carousel.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, carousel) : carousel.ItemTemplate;
                if (template.CreateContent() is View content)
                {
                    content.BindingContext = item;
                    var texts = new List<string>();
                    Walk(content, texts, new List<Target>(), null, true);
                    text += " " + string.Join(" | ", texts);
                }
            }
            return text;
        }

        static string File(ImageSource source)
        {
            switch (source)
            {
                case null:
                    return null;
                case FileImageSource file:
                    return Path.GetFileName(file.File);
                case UriImageSource uri:
                    return Path.GetFileName(uri.Uri?.AbsolutePath);
                default:
                    return source.GetType().Name.Replace("ImageSource", "").ToLowerInvariant();
            }
        }

        List<Target> Targets()
        {
            Render(out var targets);
            return targets;
        }

        static Target Find(IEnumerable<Target> targets, string key)
        {
            var list = targets.Where(t => t.Keys != null).ToList();
            return list.FirstOrDefault(t => t.Keys.Any(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase)))
                ?? list.FirstOrDefault(t => t.Keys.Any(k => k?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        void Execute(string command)
        {
            int space = command.IndexOf(' ');
            var word = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var arg = space < 0 ? "" : command.Substring(space + 1).Trim();
            var onScreen = new Dictionary<string, Action<string>>
            {
                ["tap"] = Tap, ["select"] = Select, ["action"] = Action, ["refresh"] = Refresh, ["back"] = Back,
                ["menu"] = Menu, ["tab"] = Tab, ["date"] = Date, ["flip"] = Flip, ["sleep"] = Sleep, ["resume"] = Sleep,
                ["beacon"] = Beacon
            };
            if (asleep && !new[] { "resume", "network", "beacon", "screen", "help", "sleep" }.Contains(word))
            {
                PhonePlatform.Print("[phone] the app sleeps: resume first");
            }
            else if (onScreen.TryGetValue(word, out var action))
            {
                Loop.Invoke(() => action(word == "resume" ? null : arg));
            }
            else if (word == "help")
            {
                PhonePlatform.Print(Help);
            }
            else if (word == "qr")
            {
                ShowQrCode(arg);
            }
            else if (word == "network" && (arg == "on" || arg == "off"))
            {
                ((Plugin.Connectivity.Connectivity)Plugin.Connectivity.CrossConnectivity.Current).IsConnected = arg == "on";
            }
            else if (word != "screen")
            {
                PhonePlatform.Print("[phone] unknown command \"" + command + "\" (help lists the commands)");
            }
        }

        /// <summary>sleep: the app goes to the background; resume (null): it comes back.</summary>
        void Sleep(string arg)
        {
            if (asleep == (arg == null))
            {
                asleep = arg != null;
                if (asleep)
                {
                    app.SendSleep();
                }
                else
                {
                    app.SendResume();
                }
            }
        }

        void Refresh(string arg)
        {
            var list = Targets().Select(t => t.Element).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled && l.IsEnabled);
            if (list == null)
            {
                PhonePlatform.Print("[phone] nothing to pull to refresh");
            }
            else if (!list.IsRefreshing)
            {
                list.SendRefreshing();
            }
        }

        void Menu(string arg)
        {
            var flyout = modals.Stack.Count > 0 ? null : Chain().OfType<FlyoutPage>().FirstOrDefault();
            if (flyout == null)
            {
                PhonePlatform.Print("[phone] no menu on this screen");
            }
            else
            {
                flyout.IsPresented = true;
            }
        }

        void Flip(string arg)
        {
            var web = Targets().Select(t => t.Element).OfType<WebView>().FirstOrDefault();
            if (web == null || !PhonePlatform.Flip(web))
            {
                PhonePlatform.Print("[phone] no flip button on this screen");
            }
        }

        /// <summary>A beacon near the phone: the radio discovers it if it is scanning.</summary>
        void Beacon(string arg)
        {
            var words = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 2 || !int.TryParse(words[1], out var rssi))
            {
                PhonePlatform.Print("[phone] beacon <name> <rssi>, e.g. beacon SM0001 -40");
            }
            else if (!((Plugin.BLE.Adapter)Plugin.BLE.CrossBluetoothLE.Current.Adapter).Advertise(words[0], rssi))
            {
                PhonePlatform.Print("[phone] the Bluetooth radio is not scanning");
            }
        }

        void Tap(string key)
        {
            var target = Find(Targets(), key);
            if (target == null)
            {
                PhonePlatform.Print("[phone] no \"" + key + "\" on the screen");
                return;
            }
            switch (target.Element)
            {
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    return;
                case Page page when page.Parent is TabbedPage tabbed:
                    tabbed.CurrentPage = page;
                    return;
                case VisualElement visual when !visual.IsEnabled:
                    PhonePlatform.Print("[phone] \"" + key + "\" is disabled");
                    return;
                case Button button:
                    button.SendClicked();
                    return;
                case ImageButton imageButton:
                    imageButton.SendClicked();
                    return;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return;
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return;
            }
            for (var element = target.Element; element is View view; element = element.Parent)
            {
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired <= 1).ToList();
                if (taps.Count > 0)
                {
                    taps.ForEach(g => g.SendTapped(view));
                    return;
                }
            }
            if (target.Row >= 0 && target.List.IsEnabled)
            {
                target.List.NotifyRowTapped(target.Row, target.Cell);
                return;
            }
            PhonePlatform.Print("[phone] \"" + key + "\" does not respond to taps");
        }

        /// <summary>The row named by index (of the first list, or of the named list: "name index") or by text.</summary>
        static Target Row(List<Target> targets, string key)
        {
            var rows = targets.Where(t => t.Element is Cell).ToList();
            var words = key.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0 && int.TryParse(words.Last(), out var index) && words.Length <= 2)
            {
                var list = words.Length == 2
                    ? rows.FirstOrDefault(r => string.Equals(r.List.StyleId, words[0], StringComparison.OrdinalIgnoreCase))?.List
                    : rows.FirstOrDefault()?.List;
                var row = rows.FirstOrDefault(r => r.List == list && r.Row == index);
                if (row != null || words.Length == 2)
                {
                    return row;
                }
            }
            return Find(rows, key);
        }

        void Select(string key)
        {
            var row = Row(Targets(), key);
            if (row == null)
            {
                PhonePlatform.Print("[phone] no row \"" + key + "\" on the screen");
            }
            else if (row.List.IsEnabled)
            {
                row.List.NotifyRowTapped(row.Row, row.Cell);
            }
        }

        void Action(string arg)
        {
            var targets = Targets();
            var words = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (int split = words.Length - 1; split >= 1; split--)
            {
                var action = string.Join(" ", words.Skip(split));
                var item = Row(targets, string.Join(" ", words.Take(split)))?.Cell.ContextActions
                    .FirstOrDefault(a => string.Equals(a.Text, action, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    ((IMenuItemController)item).Activate();
                    return;
                }
            }
            PhonePlatform.Print("[phone] no row with the action \"" + arg + "\" on the screen");
        }

        /// <summary>The back button: the page (and its containers) first; else the modal closes,
        /// else the navigation pops, else the menu closes.</summary>
        void Back(string arg)
        {
            var chain = Chain();
            var root = chain.First();
            if (root.SendBackButtonPressed())
            {
                return;
            }
            var navigation = chain.OfType<NavigationPage>().LastOrDefault(n => n.StackDepth > 1);
            var flyout = chain.OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
            if (modals.Stack.Count > 0)
            {
                app.NavigationProxy.PopModalAsync();
            }
            else if (navigation != null)
            {
                navigation.PopAsync();
            }
            else if (flyout != null)
            {
                flyout.IsPresented = false;
            }
            else
            {
                // On Android an unhandled back press ends the activity and the app goes away; here
                // it only prints a line and the app keeps running.
                PhonePlatform.Print("[phone] back: nothing to go back to");
            }
        }

        void Tab(string key)
        {
            var tabbed = Chain().OfType<TabbedPage>().LastOrDefault();
            var tabs = tabbed?.Children.ToList() ?? new List<Page>();
            var page = int.TryParse(key, out var index) && index >= 0 && index < tabs.Count ? tabs[index]
                : tabs.FirstOrDefault(p => string.Equals(p.Title, key, StringComparison.OrdinalIgnoreCase))
                ?? tabs.FirstOrDefault(p => p.Title?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
            if (page == null)
            {
                PhonePlatform.Print("[phone] no tab \"" + key + "\" on the screen");
            }
            else
            {
                tabbed.CurrentPage = page;
            }
        }

        /// <summary>The date picker's dialog: focus, the picked date, unfocus.</summary>
        void Date(string arg)
        {
            var picker = Targets().Select(t => t.Element).OfType<DatePicker>().FirstOrDefault(p => p.IsEnabled);
            if (!DateTime.TryParseExact(arg, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                PhonePlatform.Print("[phone] date <yyyy-MM-dd>");
            }
            else if (picker == null)
            {
                PhonePlatform.Print("[phone] no date picker on the screen");
            }
            else
            {
                picker.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                picker.SetValueFromRenderer(DatePicker.DateProperty, date);
                picker.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
        }

        /// <summary>The camera sees a QR code: the frame goes to the scanner on the screen, from the camera's thread.</summary>
        void ShowQrCode(string text)
        {
            bool scanning = false;
            Loop.Invoke(() => scanning = Targets().Any(t => t.Element is ZXingScannerView scanner && scanner.IsScanning));
            if (!scanning || text == "")
            {
                PhonePlatform.Print(text == "" ? "[phone] qr <text>" : "[phone] no scanner on the screen");
                return;
            }
            var writer = new ZXing.BarcodeWriterPixelData
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 300, Margin = 2 }
            };
            var frame = writer.Write(text);
            ZXingScannerView.ShowFrame(frame.Pixels, frame.Width, frame.Height);
        }
    }
}
