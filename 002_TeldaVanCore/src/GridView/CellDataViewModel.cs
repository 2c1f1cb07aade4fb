/*
 * Tool panel that shows the current grid cell as text, as bytes and as hex. While its control is
 * visible, it updates on each TableDataViewModelBase message. When it becomes visible, it asks the
 * active document's view for the current cell through GetCurrentCellMessage.
 */
using System;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.GridView
{
    // Tool showing the current grid cell as text, hex and image bytes; it follows the grid only
    // while its control is visible.
    public class CellDataViewModel : ToolViewModel
    {
        bool _controlVisible;

        public CellDataViewModel()
        {
            // Messages are ignored while the panel is hidden.
            Messenger.Default.Register<TableDataViewModelBase>(this, m => { if (_controlVisible) Show(m.CurrentRow, m.CurrentColumn); });
        }

        public override string HeaderText => "Cell data";
        public object Value { get; private set; }
        public string Text => Value is byte[] ? null : Value?.ToString();
        /// <summary>
        /// Byte arrays are shown raw; any other value becomes the UTF-8 bytes of its text, so "AB"
        /// shows as 41 42.
        /// </summary>
        public byte[] Bytes => Value as byte[] ?? (Value == null ? null : Encoding.UTF8.GetBytes(Value.ToString()));
        public string HexText => Bytes == null ? null : string.Join(" ", Bytes.Select(b => b.ToString("X2")));

        public bool ControlVisible
        {
            set
            {
                _controlVisible = value;
                var model = MainWindowModel.Instance.ActiveDocument as TableDataViewModelBase;
                if (!value || model == null) return;
                var msg = new GetCurrentCellMessage { Model = model };
                Messenger.Default.Send(msg);
                // Send delivers the message before it returns, so Row and Column are filled here
                // if a view answered; if none did, Row stays null and the value is cleared.
                Show(msg.Row, msg.Column);
            }
        }

        void Show(CdlRowWrapper row, int column)
        {
            // A null row or a column index beyond the row's cells shows no value.
            Value = row != null && column < row.Cells.Count ? row.Cells[column].Value : null;
            NotifyChanged("Value");
            NotifyChanged("Text");
            NotifyChanged("Bytes");
            NotifyChanged("HexText");
        }
    }
}
