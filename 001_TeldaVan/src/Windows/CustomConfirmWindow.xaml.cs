/*
 * Shows a message with buttons supplied by the caller and reports the clicked one in Result as its
 * zero-based index. The texts are wrapped in ButtonItem objects inside a Model used as
 * DataContext, and one shared click handler reads the index back from the button's Tag.
 */
using TeldaVan.Core;
using Fluent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for CustomConfirmWindow.xaml
    /// </summary>
    public partial class CustomConfirmWindow : MetroWindow
    {
        /// <summary>
        /// Stays null if the window closes without a button click, e.g. from the title bar.
        /// </summary>
        public int? Result = null;
        public CustomConfirmWindow(string message, params string[] buttons)
        {
            InitializeComponent();

            var model = new Model
            {
                Message = message,
                Buttons = buttons.Select(b => new ButtonItem()
                {
                    Text = b
                })
                .ToList(),
            };

            // Each position becomes Index and Name, so buttons "Yes" and "No" get 0 with "button0"
            // and 1 with "button1".
            for (int i= 0; i < model.Buttons.Count; i++)
            {
                model.Buttons[i].Index = i;
                model.Buttons[i].Name = "button" + i;
            }

            DataContext = model;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            var button = (System.Windows.Controls.Button)sender;
            // The unboxing cast requires each button's Tag to hold an int.
            Result = (int)button.Tag;
            Close();
        }

        public class Model
        {
            public List<ButtonItem> Buttons { get; set; }
            public string Message { get; set; }
        }

        public class ButtonItem
        {
            public string Text { get; set; }
            public int Index { get; set; }
            public string Name;
        }
    }
}
