/*
 * Runs a batch in a ShellRunner and presents its progress: a log of numbered messages, a status,
 * an elapsed time, and commands to stop the run or open it as a job. The constructor loads the
 * batch and wires the runner events. Start then begins execution along with a one-second timer
 * that refreshes the status bindings. Runner callbacks queue UI work through InvokableAction,
 * which posts to the dispatcher that owns the timer. When the runner finishes, the outcome is
 * logged, the runner is disposed and a project reload is queued.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.Interfaces;
using TeldaVan.Core.Messages;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;
using DbShell.Common;
using DbShell.Core.Runtime;
using DbShell.Core.Utility;
using TeldaVan.Core.Project;
using GalaSoft.MvvmLight.Messaging;
using RazorEngine.Templating;

namespace TeldaVan.Core.DialogModels
{
    public class ProcessViewModel : ViewModelBase
    {
        private DateTime? _executeStarted;
        private DateTime? _executeFinished;

        private ShellRunner _runner;

        /// <summary>
        /// The DispatcherTimer created here binds to the current thread's dispatcher, and all later
        /// UI work is posted to that dispatcher.
        /// </summary>
        public ProcessViewModel(IRunnable batch, string name)
        {
            _batch = batch;

            _runner = new ShellRunner();
            _runner.LoadObject(batch, DatabaseProject.Instance.ProjectFolder);
            TeldaVanScripting.InitializeContext(_runner.Context);

            Name = name;

            Messages = new ObservableCollection<ExecutableMessageItemModel>();

            _runner.OutputMessage += runner_OutputMessage;
            _runner.FinishedAsync += _runner_FinishedAsync;

            // The clock starts at construction, not at Start, so message times and DurationText
            // include any delay before Start.
            _executeStarted = DateTime.Now;
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += _dispatcherTimer_Tick;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);

            // Captured now so that EditJob uses the connection that was current when the process
            // was created.
            _connection = DatabaseConnection.CurrentItem;

            StopExecutionCommand = new RelayCommand(p => StopExecution(), p => StopExecutionEnabled());
            EditJobCommand = new RelayCommand(p => EditJob());
        }

        private void EditJob()
        {
            // With no captured connection, the batch is serialized without a connection string.
            var connectionString = _connection != null? "sqlserver://" + _connection.FullConnectionString : null;
            var xaml = XamlSerializer.Serialize(_batch, connectionString, false);
            if (xaml == null)
            {
                Injecting.Dialog.Error("Current process couldn't be stored to job");
                return;
            }
            MainWindowModel.Instance.NewDbShellWindow(xaml);
        }

        [PopupMenu("Stop execution", ImageName = "/Images/stopsmall.png")]
        public void StopExecution()
        {
            // Only flags the cancel; _isExecuting stays true, so the status reads "Canceling"
            // until the runner reports it has finished. A click queued before the finish cleared
            // the runner does nothing.
            if (!StopExecutionEnabled())
                return;
            _runner.Abort();
            _wasCanceled = true;
            DispatchLogMessage("Process canceled", ExecutableMessageType.Error);
            InvokeChangedStatus();
        }

        [PopupMenuEnabled("Stop execution")]
        public bool StopExecutionEnabled()
        {
            // Becomes false after a cancel request, and also once the run finishes, because the
            // runner is then null and _isExecuting is false.
            return _isExecuting && (_runner!=null) && !_wasCanceled;
        }
        
        public void Start()
        {
            DispatchLogMessage("Process execution started", ExecutableMessageType.Output);            
            _dispatcherTimer.Start();
            _runner.Start();            
        }

        private bool _isExecuting = true;

        public string DurationText
        {
            get
            {
                if (_executeStarted == null)
                    return "";
                if (_executeFinished == null)
                {
                    var span = DateTime.Now - _executeStarted.Value;
                    // The hh format shows only the hours component, 00 to 23; for example, 1 h 5
                    // min 9 s shows as 01:05:09.
                    return span.ToString("hh':'mm':'ss");
                }
                return (_executeFinished.Value-_executeStarted.Value).ToString("hh':'mm':'ss");
            }
            // ReSharper disable once ValueParameterNotUsed
            set
            {
            }
        }

        public bool ShowBusyIndicator
        {
            get {return _isExecuting; }
        }

        void _dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Each second re-raises the status properties, so DurationText keeps advancing while
            // the run is going.
            DoNotifyChangedStatus();
        }

        void _runner_FinishedAsync()
        {
            // Unsubscribing here stops further runner output from being logged after the finish
            // messages.
            _runner.OutputMessage -= runner_OutputMessage;
            _executeFinished = DateTime.Now;

            if (_runner.Error != null)
            {
                DispatchLogError(_runner.Error.Message);
                // For template compile failures, each compiler error is also logged as line:column
                // text, for example 12:5 followed by its message.
                var tce = _runner.Error as TemplateCompilationException;
                if (tce!=null)
                {
                    foreach (CompilerError error in tce.Errors)
                    {
                        DispatchLogError(string.Format("{0}:{1} {2}", error.Line, error.Column, error.ErrorText));
                    }
                }
                _isError = true;
            }           
            // Cleared once _isError is known, so a failed run never reads "Finished" meanwhile.
            _isExecuting = false;
            // _runner becomes null, which StopExecutionEnabled checks. _wasCanceled is reset, so a
            // canceled run that ended without error reads Finished.
            _runner.Dispose();
            _runner = null;
            _wasCanceled = false;
            InvokeChangedStatus();
            StopTimer();
            if (_isError)
                DispatchLogMessage("Process execution finished with error", ExecutableMessageType.Error);
            else
                DispatchLogMessage("Process execution finished", ExecutableMessageType.Finish);
            
            // Queued on the dispatcher at the same priority as the finish messages, so the
            // project, local storage and analysis refresh after those messages appear.
            InvokableAction(ReloadAfterFinish);
        }

        public static void ReloadAfterFinish()
        {
            DatabaseProject.Instance.UpdateProject();
            MainWindowModel.Instance.LocalStorageViewModel.Reload();
            DatabaseConnection.Current.RequestAnalysis(false);
        }

        void runner_OutputMessage(string message)
        {
            DispatchLogMessage(message, ExecutableMessageType.Output);
        }
        
        public ObservableCollection<ExecutableMessageItemModel> Messages { get; private set; }

        protected void DispatchLogMessage(string message, ExecutableMessageType type)
        {            
            // Time is the span since _executeStarted, or null if that was never set.
            var mess = new ExecutableMessageItemModel { Message = message, MessageType = type, Time = _executeStarted==null?null:( (DateTime?)DateTime.Now)-_executeStarted};
            DispatchLog(mess);
        }

        protected void DispatchLogInfo(string message)
        {
            DispatchLogMessage(message, ExecutableMessageType.Application);
        }

        protected void DispatchLogError(string message)
        {
            DispatchLogMessage(message, ExecutableMessageType.Error);
        }

        private void DoDispatchLog(ExecutableMessageItemModel message)
        {
            // This runs only on the dispatcher, so numbers count up from 1 in the order the
            // messages are added.
            message.Number = Messages.Count+1;
            Messages.Add(message);
            // Tells any listener to scroll the message list to the new item.
            Messenger.Default.Send(new ScrollToMessage(Messages, message));
        }

        protected void DispatchLog(ExecutableMessageItemModel message)
        {            
            InvokableAction(() => DoDispatchLog(message));
        }

        public void InvokableAction(Action action)
        {
            // ApplicationIdle priority lets the posted work run after pending input and rendering;
            // the call itself returns at once.
            _dispatcherTimer.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, action);
        }
        
        protected void StartTimer()
        {
            _dispatcherTimer.Start();
        }

        protected void StopTimer()
        {
            _dispatcherTimer.Stop();
        }

        protected virtual void DoNotifyChangedStatus()
        {
            NotifyChanged("StatusText");
            NotifyChanged("Image");
            NotifyChanged("StatusImage");
            NotifyChanged("DurationText");
            NotifyChanged("ShowBusyIndicator");

            // Makes WPF re-query CanExecute, so the Stop button turns disabled once execution ends
            // or is canceled.
            CommandManager.InvalidateRequerySuggested();
        }

        protected void InvokeChangedStatus()
        {
            InvokableAction(DoNotifyChangedStatus);
        }

        public string Name { get; private set; }

        public string StatusText
        {
            get
            {
                // While running, a requested cancel shows Canceling; after the run, an error takes
                // precedence over Finished.
                if (_isExecuting)
                {
                    if (_wasCanceled)
                        return "Canceling";
                    return "Executing";
                }
                if (_isError)
                    return "Error";
                return "Finished";
            }
        }

        public string StatusImage
        {
            get
            {
                // The error image is checked before the running state, unlike StatusText.
                if (_isError)
                    return "/Images/errorsmall.png";
                if (_isExecuting)
                    return "/Images/runsmall.png";
                return "/Images/oksmall.png";
            }
        }

        [PopupMenu("Show window")]
        public void ShowWindow()
        {
            InvokableAction(() => Injecting.Dialog.ShowProcessWindow(this));
        }

        public ICommand StopExecutionCommand { get; private set; }
        public ICommand EditJobCommand { get; private set; }

        private DispatcherTimer _dispatcherTimer;

        private bool _isError;
        private bool _wasCanceled;

        private readonly IRunnable _batch;

        private DatabaseProjectItem _connection;
    }
}
