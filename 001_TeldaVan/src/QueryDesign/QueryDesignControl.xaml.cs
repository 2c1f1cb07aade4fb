/*
 * Ties a query design view to its view model's lifetime: whenever DataContext changes, the
 * previously bound model is unsubscribed and closed, and the new one is subscribed and opened.
 * Focus moves to fakeButton at idle priority when the model is already active on binding. It also
 * moves when the model later becomes active while it is still the main window's active document.
 */
using TeldaVan.Core.QueryDesign;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.QueryDesign
{
    /// <summary>
    /// Interaction logic for QueryDesignControl.xaml
    /// </summary>
    public partial class QueryDesignControl : UserControl
    {
        /// <summary>
        /// Holds the model this control subscribed to, because when the DataContext change is
        /// reported Model already returns the new value.
        /// </summary>
        QueryDesignViewModel _bindedModel = null;

        public QueryDesignControl()
        {
            InitializeComponent();
        }

        public QueryDesignViewModel Model { get { return (QueryDesignViewModel)DataContext; } }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name == "DataContext")
            {
                if (_bindedModel != null)
                {
                    _bindedModel.PropertyChanged -= _bindedModel_PropertyChanged;
                    _bindedModel.Close();
                }
                _bindedModel = Model;
                if (_bindedModel != null)
                {
                    _bindedModel.PropertyChanged += _bindedModel_PropertyChanged;
                    _bindedModel.Open();
                    if (_bindedModel.IsActive)
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
                        {
                            this.fakeButton.Focus();
                        }));
                    }
                }
            }
        }

        void _bindedModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsActive" && _bindedModel != null && _bindedModel.IsActive)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    // Checked when the deferred action runs rather than when IsActive changed, so
                    // a document replaced in between does not take focus.
                    if(TeldaVan.Core.MainWindow.MainWindowModel.Instance.ActiveDocument==_bindedModel)
                        this.fakeButton.Focus();
                }));
            }
        }
    }
}
