/*
 * A numbered message from an execution, with its type (output, error, application or finish) and
 * an optional time.
 */
using System;

namespace TeldaVan.Core.ContentModels
{
    public enum ExecutableMessageType
    {
        Output,
        Error,
        Application,
        Finish
    }

    public class ExecutableMessageItemModel
    {
        public int Number { get; set; }
        public string Message { get; set; }
        public ExecutableMessageType MessageType { get; set; }
        public TimeSpan? Time { get; set; }
    }
}
