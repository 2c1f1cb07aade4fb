/*
 * Editor control for widget definitions with code completion attached. It opens the completion
 * list when a ShowCompletionMessage arrives for its own model.
 */
using TeldaVan.Behaviours;
using TeldaVan.Controls;
using TeldaVan.Core.ContentModels;
using GalaSoft.MvvmLight.Messaging;

namespace TeldaVan.ObjectView
{
    /// <summary>
    /// Interaction logic for WidgetDesignerControl.xaml
    /// </summary>
    public partial class WidgetDesignerControl : EditorControlBase
    {
        CodeCompletionBehaviour _compl;
        public WidgetDesignerControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because textEditor is created there.
            InitializeEditor(textEditor);

            _compl = CodeCompletionBehaviour.Attach(textEditor);
            Messenger.Default.Register<ShowCompletionMessage>(this, ProcessShowCompletion);
        }

        void ProcessShowCompletion(ShowCompletionMessage msg)
        {
            // Every designer receives the message, so only the one whose model matches shows
            // completion.
            if (msg.Model == Model)
                _compl.ShowCompletion(CodeCompletionBehaviour.CompletionReason.ExplicitCommand);
        }
    }
}
