// The host's part, as the browser and CRM's form would do it: loads an organization and form from a JSON file,
// starts the application on the page, pumps its UI thread and prints what the page showed.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ActivityTimerApp;
using Crm;

namespace Runner
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Runner FORM.json");
                return 2;
            }
            FormPage page = new FormPage(PageFile.Read(args[0]));
            App app = new App();
            page.Start(app);
            page.Pump(() => page.ControlHidden);

            foreach (string message in page.Messages)
                Console.WriteLine("message: " + message);
            foreach (string dialog in page.Dialogs)
                Console.WriteLine("dialog: " + dialog);
            Console.WriteLine("control hidden: " + page.ControlHidden);
            foreach (KeyValuePair<string, object> attribute in page.File.Form.Attributes)
                Console.WriteLine("attribute " + attribute.Key + ": " + attribute.Value);
            Console.WriteLine("MainPage shows:");
            Print(((UserControl)app.RootVisual).Content);
            return 0;
        }

        private static void Print(UIElement element)
        {
            if (element.Visibility == Visibility.Collapsed)
                return;
            if (element is TextBlock)
                Console.WriteLine("  " + ((TextBlock)element).Text);
            if (element is Button)
                Console.WriteLine("  [" + ((Button)element).Content + "]");
            if (element is StackPanel)
            {
                foreach (UIElement child in ((StackPanel)element).Children)
                    Print(child);
            }
        }
    }
}
