// Stand-in for the iOS device's screen: lays out the page on top, prints it as numbered views,
// carries out the user's commands on them, measures text and draws the screen to a PNG file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.iOS
{
    static class StandInScreen
    {
        const double BarHeight = 44;

        class Row
        {
            public ListView List;
            public int Index;
            public Cell Cell;
            public List<string> Texts;
        }

        static readonly PropertyInfo myPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        static readonly List<object> myNumbered = new List<object>();
        static readonly SKPaint myTextPaint = new SKPaint { Typeface = SKTypeface.Default, IsAntialias = true };

        static Page ScreenPage(out bool hasBar)
        {
            hasBar = false;
            Page root = StandInDevice.App?.MainPage;
            if (root == null)
            {
                return null;
            }
            IReadOnlyList<Page> modals = root.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                root = modals[modals.Count - 1];
            }
            Page shown = root;
            while (shown is NavigationPage navigation && navigation.CurrentPage != null)
            {
                shown = navigation.CurrentPage;
                hasBar = NavigationPage.GetHasNavigationBar(shown);
            }
            return shown;
        }

        static void EnablePlatform(Element element)
        {
            // On a device the renderers mark each element platform-enabled as they are created;
            // this stub instead sets the flag through reflection on every element of the main
            // page's logical tree, and of each modal page, before laying out.
            if (element is VisualElement visual && !(bool)myPlatformEnabled.GetValue(visual))
            {
                myPlatformEnabled.SetValue(visual, true);
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                EnablePlatform(child);
            }
        }

        static Page LayoutScreen(out bool hasBar)
        {
            hasBar = false;
            Page main = StandInDevice.App?.MainPage;
            if (main == null)
            {
                return null;
            }
            EnablePlatform(main);
            foreach (Page modal in main.Navigation.ModalStack.ToList())
            {
                EnablePlatform(modal);
            }
            // The screen settles as on a device: what a layout pass sets off runs before the next
            // pass, until nothing more is asked for.
            Page shown = ScreenPage(out hasBar);
            // A device lays out again whenever something asks for it, with no cap; here the layout
            // pass and the queued work it sets off repeat at most ten times for each print or
            // drawing.
            for (int pass = 0; pass < 10; pass++)
            {
                shown = ScreenPage(out hasBar);
                // The page gets the full device height less only the 44-point bar when there is
                // one; no status bar or safe-area inset is taken off, unlike on a device.
                shown.Layout(new Rectangle(0, 0, StandInDevice.Width, StandInDevice.Height - (hasBar ? BarHeight : 0)));
                if (!StandInDevice.RunQueued())
                {
                    break;
                }
            }
            return shown;
        }

        public static string Print()
        {
            StringBuilder text = new StringBuilder();
            foreach (string note in StandInDevice.Notes)
            {
                text.AppendLine(note);
            }
            StandInDevice.Notes.Clear();
            myNumbered.Clear();
            Page shown = LayoutScreen(out bool hasBar);
            if (shown != null)
            {
                text.AppendLine("== " + shown.Title);
                if (hasBar && shown.ToolbarItems.Count > 0)
                {
                    text.AppendLine("toolbar: " + string.Join(" | ", shown.ToolbarItems.Select(t => t.Text)));
                }
                Walk(shown, text);
            }
            foreach (object dialog in StandInDevice.Dialogs)
            {
                if (dialog is AlertArguments alert)
                {
                    text.AppendLine("dialog '" + alert.Title + "' '" + alert.Message + "'" + Buttons(alert.Accept, alert.Cancel));
                }
                else if (dialog is ActionSheetArguments sheet)
                {
                    text.AppendLine("sheet '" + sheet.Title + "'" + Buttons(SheetButtons(sheet).ToArray()));
                }
            }
            return text.ToString();
        }

        static string Buttons(params string[] buttons)
        {
            return string.Concat(buttons.Where(b => b != null).Select(b => " [" + b + "]"));
        }

        static IEnumerable<string> SheetButtons(ActionSheetArguments sheet)
        {
            return new[] { sheet.Destruction }.Concat(sheet.Buttons ?? new string[0]).Concat(new[] { sheet.Cancel }).Where(b => b != null);
        }

        static void Walk(Element element, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is ListView list)
            {
                int index = 0;
                foreach (Cell cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems.ToList())
                {
                    Row row = new Row { List = list, Index = index, Cell = cell, Texts = CellTexts(cell) };
                    bool selected = list.SelectedItem != null && list.SelectedItem == cell.BindingContext;
                    Number(row, "Row '" + string.Join("' '", row.Texts) + "'" + (selected ? " (selected)" : ""), text);
                    index++;
                }
                return;
            }
            string description = Describe(element);
            if (description != null)
            {
                Number(element, description, text);
            }
            if (element is Button || element is Picker || element is RadioButton || element is InputView)
            {
                return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(child, text);
            }
        }

        static void Number(object item, string description, StringBuilder text)
        {
            myNumbered.Add(item);
            text.AppendLine("#" + myNumbered.Count + " " + description);
        }

        static List<string> CellTexts(Cell cell)
        {
            List<string> texts = new List<string>();
            if (cell is TextCell textCell)
            {
                texts.Add(textCell.Text);
                if (!string.IsNullOrEmpty(textCell.Detail))
                {
                    texts.Add(textCell.Detail);
                }
            }
            else if (cell is ViewCell viewCell && viewCell.View != null)
            {
                CollectTexts(viewCell.View, texts);
            }
            return texts;
        }

        static void CollectTexts(Element element, List<string> texts)
        {
            if (element is Label label)
            {
                texts.Add(label.Text);
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                CollectTexts(child, texts);
            }
        }

        static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    return "Label '" + label.Text + "'";
                case Entry entry:
                    return "Entry '" + entry.Text + "'" + (string.IsNullOrEmpty(entry.Text) && !string.IsNullOrEmpty(entry.Placeholder) ? " placeholder '" + entry.Placeholder + "'" : "");
                case Button button:
                    return "Button '" + button.Text + "'" + (button.IsEnabled ? "" : " (disabled)");
                case Switch toggle:
                    return "Switch " + (toggle.IsToggled ? "on" : "off");
                case RadioButton radio:
                    return "RadioButton '" + radio.Content + "' " + (radio.IsChecked ? "on" : "off");
                case Slider slider:
                    return "Slider " + slider.Value.ToString("0.00", CultureInfo.InvariantCulture);
                case Picker picker:
                    return "Picker '" + picker.Title + "' = '" + picker.SelectedItem + "' [" + string.Join("|", picker.Items) + "]";
                case SKCanvasView canvas:
                    return "SKCanvasView " + Math.Round(canvas.Width) + "x" + Math.Round(canvas.Height);
                case View view when Tap(view, 1) != null || Tap(view, 2) != null:
                    return view.GetType().Name + " (" + (Tap(view, 1) != null ? "tap" : "double tap") + ")" + (view.BackgroundColor == Color.Default ? "" : " " + view.BackgroundColor.ToHex());
            }
            return null;
        }

        static TapGestureRecognizer Tap(View view, int taps)
        {
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(g => g.NumberOfTapsRequired == taps);
        }

        static List<string> TextsOf(object item)
        {
            switch (item)
            {
                case Row row:
                    return row.Texts;
                case Button button:
                    return new List<string> { button.Text };
                case RadioButton radio:
                    return new List<string> { radio.Content?.ToString() };
                case Label label:
                    return new List<string> { label.Text };
            }
            return new List<string>();
        }

        /// <summary>
        /// Carries out one command; returns what the device has to say about it, or "".
        /// </summary>
        public static string Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string verb = words[0];
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (verb)
            {
                case "tap":
                    return TapCommand(rest);
                case "doubletap":
                    return DoubleTap(Numbered(rest));
                case "type":
                case "pick":
                    string[] parts = rest.Split(new[] { ' ' }, 2);
                    object item = Numbered(parts[0]);
                    string value = parts.Length > 1 ? parts[1] : "";
                    return verb == "type" ? TypeText(item, value) : Pick(item, value);
                case "toggle":
                    return Toggle(Numbered(rest));
                case "screen":
                    SavePng(rest);
                    return "saved " + rest;
                case "wait":
                    StandInDevice.Pump(int.Parse(rest, CultureInfo.InvariantCulture));
                    return "";
                case "volume":
                    return StandInDevice.PressVolume(rest);
            }
            return "error: unknown command '" + verb + "'";
        }

        static object Numbered(string reference)
        {
            if (!reference.StartsWith("#") || !int.TryParse(reference.Substring(1), out int number) || number < 1 || number > myNumbered.Count)
            {
                throw new ArgumentException("no view " + reference + " on the screen");
            }
            return myNumbered[number - 1];
        }

        static string TapCommand(string target)
        {
            if (StandInDevice.Dialogs.Count > 0)
            {
                return AnswerDialog(target);
            }
            if (target.StartsWith("#"))
            {
                return TapItem(Numbered(target));
            }
            Print();
            Page shown = ScreenPage(out bool hasBar);
            if (hasBar)
            {
                ToolbarItem toolbarItem = shown.ToolbarItems.FirstOrDefault(t => t.Text == target);
                if (toolbarItem != null)
                {
                    ((IMenuItemController)toolbarItem).Activate();
                    return "";
                }
            }
            foreach (object item in myNumbered.ToList())
            {
                if (!(item is Label) && TextsOf(item).Contains(target))
                {
                    return TapItem(item);
                }
            }
            foreach (object item in myNumbered.ToList())
            {
                if (item is Label label && Tap(label, 1) != null && label.Text == target)
                {
                    return TapItem(item);
                }
            }
            return "error: nothing to tap called '" + target + "'";
        }

        static string AnswerDialog(string answer)
        {
            object dialog = StandInDevice.Dialogs[0];
            if (dialog is AlertArguments alert && (answer == alert.Accept || answer == alert.Cancel))
            {
                StandInDevice.Dialogs.RemoveAt(0);
                alert.SetResult(answer == alert.Accept);
                return "";
            }
            if (dialog is ActionSheetArguments sheet && SheetButtons(sheet).Contains(answer))
            {
                StandInDevice.Dialogs.RemoveAt(0);
                sheet.SetResult(answer);
                return "";
            }
            return "error: the dialog has no button '" + answer + "'";
        }

        static string TapItem(object item)
        {
            switch (item)
            {
                case Row row:
                    row.List.NotifyRowTapped(row.Index, row.Cell);
                    return "";
                // Only Pressed and Clicked are raised here, whereas the iOS button renderer raises
                // Released before Clicked when the finger lifts inside the button.
                case Button button:
                    if (!button.IsEnabled)
                    {
                        return "error: the button is disabled";
                    }
                    ((IButtonController)button).SendPressed();
                    ((IButtonController)button).SendClicked();
                    return "";
                case RadioButton radio:
                    radio.IsChecked = true;
                    return "";
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return "";
                case View view when Tap(view, 1) != null:
                    Tap(view, 1).SendTapped(view);
                    return "";
            }
            return "error: that view takes no tap";
        }

        static string DoubleTap(object item)
        {
            if (item is View view && Tap(view, 2) != null)
            {
                Tap(view, 2).SendTapped(view);
                return "";
            }
            return "error: that view takes no double tap";
        }

        static string TypeText(object item, string text)
        {
            if (item is Entry entry)
            {
                // The whole text is set in one step and Completed is raised as if Return had been
                // pressed; on a device the text changes with each key and Completed comes only
                // from the Return key.
                entry.Text = text;
                entry.SendCompleted();
                return "";
            }
            return "error: that view takes no text";
        }

        static string Pick(object item, string value)
        {
            if (item is Picker picker && picker.Items.Contains(value))
            {
                picker.SelectedIndex = picker.Items.IndexOf(value);
                return "";
            }
            return "error: no item '" + value + "' to pick";
        }

        static string Toggle(object item)
        {
            if (item is Switch toggle)
            {
                toggle.IsToggled = !toggle.IsToggled;
                return "";
            }
            if (item is RadioButton radio)
            {
                radio.IsChecked = !radio.IsChecked;
                return "";
            }
            return "error: that view does not toggle";
        }

        static float FontSize(VisualElement view)
        {
            double size = 17;
            if (view is IFontElement font && font.FontSize > 0)
            {
                size = font.FontSize;
            }
            return (float)size;
        }

        static double TextWidth(string text, float fontSize)
        {
            myTextPaint.TextSize = fontSize;
            // Text is measured with SkiaSharp's default typeface rather than the iOS system font,
            // so widths, and the sizes built from them, need not match a device.
            return string.IsNullOrEmpty(text) ? 0 : myTextPaint.MeasureText(text);
        }

        /// <summary>
        /// The size a view asks for on the device, from its text measured with SkiaSharp.
        /// </summary>
        public static SizeRequest NativeSize(VisualElement view, double widthConstraint)
        {
            float fontSize = FontSize(view);
            // Heights come from fixed numbers here and not from UIKit's native measuring: a line
            // is 1.25 times the font size, rounded up, so the default 17-point font gives
            // ceil(21.25) = 22 per line.
            double lineHeight = Math.Ceiling(fontSize * 1.25);
            switch (view)
            {
                case Label label:
                    string[] lines = (label.Text ?? "").Split('\n');
                    double width = lines.Max(l => TextWidth(l, fontSize));
                    double count = lines.Length;
                    if (width > widthConstraint && label.LineBreakMode == LineBreakMode.WordWrap)
                    {
                        count = lines.Sum(l => Math.Max(1, Math.Ceiling(TextWidth(l, fontSize) / widthConstraint)));
                        width = widthConstraint;
                    }
                    return new SizeRequest(new Size(Math.Ceiling(width), lineHeight * count));
                case Entry entry:
                    return new SizeRequest(new Size(Math.Max(60, TextWidth(entry.Text ?? entry.Placeholder, fontSize) + 16), 34));
                case Button button:
                    return new SizeRequest(new Size(TextWidth(button.Text, fontSize) + 30, 40));
                case Switch _:
                    return new SizeRequest(new Size(51, 31));
                case RadioButton radio:
                    return new SizeRequest(new Size(TextWidth(radio.Content?.ToString(), fontSize) + 30, 30));
                case Picker picker:
                    return new SizeRequest(new Size(Math.Max(60, TextWidth(picker.SelectedItem?.ToString() ?? picker.Title, fontSize) + 16), 34));
            }
            // Any view not listed above asks for a fixed 40 by 40, whereas on a device the native
            // control behind each view gives its own size.
            return new SizeRequest(new Size(40, 40));
        }

        /// <summary>
        /// Draws the screen as it stands: backgrounds, texts and each canvas view's last drawing.
        /// </summary>
        static void SavePng(string fileName)
        {
            Page shown = LayoutScreen(out bool hasBar);
            SKImageInfo info = new SKImageInfo(StandInDevice.Width, StandInDevice.Height);
            using (SKSurface surface = SKSurface.Create(info))
            {
                SKCanvas canvas = surface.Canvas;
                canvas.Clear(SKColors.White);
                float top = 0;
                if (hasBar)
                {
                    top = (float)BarHeight;
                    using (SKPaint bar = new SKPaint { Color = new SKColor(0xF0, 0xF0, 0xF0) })
                    {
                        canvas.DrawRect(0, 0, info.Width, top, bar);
                    }
                    DrawText(canvas, shown.Title, new Rectangle(10, 0, info.Width, top), 17, Color.Black, TextAlignment.Start);
                    string tools = string.Join("   ", shown.ToolbarItems.Select(t => t.Text));
                    DrawText(canvas, tools, new Rectangle(0, 0, info.Width - 10, top), 15, Color.FromRgb(0, 122, 255), TextAlignment.End);
                }
                if (shown != null)
                {
                    Draw(canvas, shown, 0, top);
                }
                float y = 20;
                foreach (object dialog in StandInDevice.Dialogs)
                {
                    string text = dialog is AlertArguments alert
                        ? alert.Title + ": " + alert.Message + Buttons(alert.Accept, alert.Cancel)
                        : ((ActionSheetArguments)dialog).Title + Buttons(SheetButtons((ActionSheetArguments)dialog).ToArray());
                    using (SKPaint box = new SKPaint { Color = new SKColor(0xFF, 0xFF, 0xFF, 0xF0) })
                    {
                        canvas.DrawRect(info.Width / 8, info.Height / 3 + y, info.Width * 3 / 4, 60, box);
                    }
                    DrawText(canvas, text, new Rectangle(info.Width / 8, info.Height / 3 + y, info.Width * 3 / 4, 60), 17, Color.Black, TextAlignment.Center);
                    y += 70;
                }
                using (SKImage image = surface.Snapshot())
                using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
                using (FileStream file = File.Create(fileName))
                {
                    data.SaveTo(file);
                }
            }
        }

        static void Draw(SKCanvas canvas, Element element, double originX, double originY)
        {
            if (!(element is VisualElement visual) || !visual.IsVisible)
            {
                return;
            }
            double x = originX + visual.X + visual.TranslationX;
            double y = originY + visual.Y + visual.TranslationY;
            Rectangle area = new Rectangle(x, y, visual.Width, visual.Height);
            if (visual.BackgroundColor != Color.Default)
            {
                using (SKPaint fill = new SKPaint { Color = visual.BackgroundColor.ToSKColor() })
                {
                    canvas.DrawRect((float)x, (float)y, (float)visual.Width, (float)visual.Height, fill);
                }
            }
            float fontSize = FontSize(visual);
            switch (visual)
            {
                case SKCanvasView view when view.Snapshot != null:
                    canvas.DrawImage(view.Snapshot, (float)x, (float)y);
                    return;
                case Label label:
                    DrawText(canvas, label.Text, area, fontSize, label.TextColor, label.HorizontalTextAlignment);
                    return;
                case Entry entry:
                    DrawBox(canvas, area);
                    DrawText(canvas, string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text, area.Inflate(-6, 0), fontSize, string.IsNullOrEmpty(entry.Text) ? Color.Gray : entry.TextColor, TextAlignment.Start);
                    return;
                case Picker picker:
                    DrawBox(canvas, area);
                    DrawText(canvas, picker.SelectedItem?.ToString() ?? picker.Title, area.Inflate(-6, 0), fontSize, picker.SelectedItem == null ? Color.Gray : picker.TextColor, TextAlignment.Start);
                    return;
                case Button button:
                    DrawText(canvas, button.Text, area, fontSize, button.TextColor == Color.Default ? Color.FromRgb(0, 122, 255) : button.TextColor, TextAlignment.Center);
                    return;
                case Switch toggle:
                    using (SKPaint fill = new SKPaint { Color = toggle.IsToggled ? new SKColor(0x34, 0xC7, 0x59) : SKColors.LightGray, IsAntialias = true })
                    {
                        // The switch is drawn as a filled rounded track only, with no thumb as on
                        // a device.
                        canvas.DrawRoundRect((float)x, (float)y, 51, 31, 15, 15, fill);
                    }
                    return;
                case RadioButton radio:
                    DrawText(canvas, (radio.IsChecked ? "(o) " : "( ) ") + radio.Content, area, fontSize, Color.Black, TextAlignment.Start);
                    return;
                case ListView list:
                    double rowY = y;
                    foreach (Cell cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems.ToList())
                    {
                        Color rowColor = list.SelectedItem != null && list.SelectedItem == cell.BindingContext ? Color.LightGray : Color.Default;
                        if (rowColor != Color.Default)
                        {
                            using (SKPaint fill = new SKPaint { Color = rowColor.ToSKColor() })
                            {
                                // Rows are drawn 44 high with 17-point text whatever the
                                // ListView's RowHeight or uneven-row setting, which a device would
                                // follow.
                                canvas.DrawRect((float)x, (float)rowY, (float)visual.Width, 44, fill);
                            }
                        }
                        DrawText(canvas, string.Join("   ", CellTexts(cell)), new Rectangle(x + 10, rowY, visual.Width - 10, 44), 17, Color.Black, TextAlignment.Start);
                        rowY += 44;
                    }
                    return;
            }
            double childX = x;
            double childY = y;
            if (visual is ScrollView scroll)
            {
                childX -= scroll.ScrollX;
                childY -= scroll.ScrollY;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                Draw(canvas, child, childX, childY);
            }
        }

        static void DrawBox(SKCanvas canvas, Rectangle area)
        {
            using (SKPaint border = new SKPaint { Color = SKColors.Gray, IsStroke = true })
            {
                canvas.DrawRect((float)area.X, (float)area.Y, (float)area.Width, (float)area.Height, border);
            }
        }

        static void DrawText(SKCanvas canvas, string text, Rectangle area, float fontSize, Color color, TextAlignment alignment)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            using (SKPaint paint = new SKPaint { Typeface = SKTypeface.Default, IsAntialias = true, TextSize = fontSize, Color = color == Color.Default ? SKColors.Black : color.ToSKColor() })
            {
                double lineY = area.Y + fontSize;
                foreach (string line in text.Split('\n'))
                {
                    double width = paint.MeasureText(line);
                    double lineX = area.X;
                    if (alignment == TextAlignment.Center)
                    {
                        lineX = area.X + (area.Width - width) / 2;
                    }
                    else if (alignment == TextAlignment.End)
                    {
                        lineX = area.Right - width;
                    }
                    canvas.DrawText(line, (float)lineX, (float)lineY, paint);
                    lineY += fontSize * 1.25;
                }
            }
        }
    }
}
