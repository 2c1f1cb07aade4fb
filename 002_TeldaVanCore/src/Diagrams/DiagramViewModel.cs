/*
 * Edits a diagram document of database tables and the foreign-key references between them, saved
 * as XML holding table properties plus a layout algorithm name. Tables and References are the
 * shared state: every add and remove path updates them together with each table's RefsAsFrom and
 * RefsAsTo lists. It then drops the cached Graph and name lists so they are rebuilt on the next
 * read. References are not saved but rebuilt from the current database structure on load,
 * connection switch or structure change. Placement, relayout, rendering and closing the chooser
 * window are requested by sending messages through the default Messenger.
 */
using System.Collections.Generic;
using TeldaVan.Core.Project;
using DbShell.Driver.Common.Structure;
using System.Linq;
using TeldaVan.Core.Utility;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media.Imaging;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.ProjectItems;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.AppObjects;
using DbShell.Driver.Common.Utility;
using System.Xml;
using Microsoft.Win32;
using System.IO;
using System;
using System.Globalization;

namespace TeldaVan.Core.Diagrams
{
	public class DiagramViewModel : TextFileViewModel
	{
		public DiagramViewModel()
		{
			ChooseTablesCommand = new RelayCommand((object p) => ChooseTables());
			ClearSelectedItemsCommand = new RelayCommand((object p) => ClearSelectedItems());
			// Export is enabled only when licensing reports the diagram_to_image feature. Remove
			// and AddReferences need at least one selected table.
			ExportImageCommand = new RelayCommand((object p) => ExportImage(), (object p) => Licensing.HasFeature("diagram_to_image"));
			RemoveTablesCommand = new RelayCommand((object p) => RemoveTables(), (object p) => Tables.Any(t => t.IsSelected));
			AddReferencesCommand = new RelayCommand((object p) => AddReferencedTables(), (object p) => Tables.Any(t => t.IsSelected));
			RelayoutCommand = new RelayCommand((object p) => Relayout());
			LayoutAlgorithms = new List<string>();
			LayoutAlgorithms.Add("BoundedFR");
			LayoutAlgorithms.Add("Circular");
			LayoutAlgorithms.Add("CompoundFDP");
			LayoutAlgorithms.Add("EfficientSugiyama");
			LayoutAlgorithms.Add("FR");
			LayoutAlgorithms.Add("ISOM");
			LayoutAlgorithms.Add("KK");
			LayoutAlgorithms.Add("LinLog");
			LayoutAlgorithms.Add("Tree");
		}

		public ICommand ChooseTablesCommand { get; private set; }
		public ICommand ExportImageCommand { get; private set; }
		public ICommand ClearSelectedItemsCommand { get; private set; }
		public ICommand RemoveTablesCommand { get; private set; }
		public ICommand AddReferencesCommand { get; private set; }
		public ICommand RelayoutCommand { get; private set; }

		private DiagramGraph _graph;

		/// <summary>
		/// Built lazily from Tables and References and cached until ChangedGraph clears it.
		/// </summary>
		public DiagramGraph Graph
		{
			get
			{
				if (_graph == null)
				{
					_graph = BuildGraph();
				}
				return _graph;
			}
		}


		public List<string> LayoutAlgorithms { get; private set; }
		public string SelectedLayoutAlgorithm
		{
			get { return _selectedLayoutAlgorithm; }
			set
			{
				_selectedLayoutAlgorithm = value;
				NotifyChanged("SelectedLayoutAlgorithm");
			}
		}

		private List<NameWithSchema> _availableTableNames;

		/// <summary>
		/// Caches the tables in the current database structure that are not yet in the diagram.
		/// NotifyChangedTables clears the cache so it is recomputed after adds and removes.
		/// </summary>
		public List<NameWithSchema> AvailableTableNames
		{
			get
			{
				if (_availableTableNames == null)
				{
					_availableTableNames = DatabaseConnection.CurrentStructure.Tables.Select(t => t.FullName).ToList();
					_availableTableNames.RemoveAll(name => Tables.Any(t => t.FullName == name));
				}
				return _availableTableNames;
			}
		}

		private List<NameWithSchema> _tableNamesInDiagram;

		public List<NameWithSchema> TableNamesInDiagram
		{
			get
			{
				if (_tableNamesInDiagram == null)
				{
					_tableNamesInDiagram = Tables.Select(t => t.FullName).ToList();
				}
				return _tableNamesInDiagram;
			}
		}


		public List<DiagramTable> Tables = new List<DiagramTable>();
		public List<DiagramReference> References = new List<DiagramReference>();

		string _selectedLayoutAlgorithm = "BoundedFR";

		private void Relayout()
		{
			Messenger.Default.Send(new RelayoutDiagramMessage(this));
		}

		/// <summary>
		/// Reloads against the new connection before the base handling runs.
		/// </summary>
		public override void HandleConnectionSwitch()
		{
			ReloadFromDatabase();
			base.HandleConnectionSwitch();
		}

		public override void HandleStructureChanged()
		{
			ReloadFromDatabase();
		}

		public void AddReferencedTables()
		{
			AddReferencedTables(SelectedItems);
		}

		/// <summary>
		/// Gathers both the tables these reference and the tables that reference them. The set
		/// removes duplicates and AddTables skips tables already shown, so each new table is added
		/// once. Tables with no loaded Structure contribute nothing.
		/// </summary>
		public void AddReferencedTables(IEnumerable<DiagramTable> tables)
		{
			HashSet<NameWithSchema> refimported = new HashSet<NameWithSchema>();

			foreach (var table in tables.Select(t => t.Structure).Where(t => t != null))
			{
				foreach (var fk in table.ForeignKeys)
				{
					refimported.Add(fk.RefTable.FullName);
				}

				foreach (var fk in table.GetReferences())
				{
					refimported.Add(fk.OwnerTable.FullName);
				}
			}
			AddTables(refimported);
		}

		void ExportImage()
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.DefaultExt = ".png";
			dialog.Filter = "PNG images|*.png|JPEG images|*.jpg";
			dialog.Title = "Save diagram as image";
			if (dialog.ShowDialog().GetValueOrDefault())
			{
				// A recipient is expected to fill msg.Bitmap while the message is sent. If none
				// does, no file is written.
				RenderDiagramMessage msg = new RenderDiagramMessage(this);
				Messenger.Default.Send(msg);
				if (msg.Bitmap == null)
				{
					return;
				}
				BitmapEncoder encoder;
				// The encoder follows the file name, not the chosen filter. "a.JPG" gives JPEG,
				// while "a.jpeg" or "a.png" gives PNG.
				if (dialog.FileName.EndsWith(".jpg", true, CultureInfo.InvariantCulture))
				{
					encoder = new JpegBitmapEncoder();
				}
				else
				{
					encoder = new PngBitmapEncoder();
				}
				encoder.Frames.Add(BitmapFrame.Create(msg.Bitmap));
				using (Stream stm = File.Create(dialog.FileName))
				{
					encoder.Save(stm);
				}
			}

		}

		/// <summary>
		/// Closes any choose-tables window for this diagram before the base close.
		/// </summary>
		public override void Close()
		{
			CloseChooseTablesWindow();
			base.Close();
		}

		void CloseChooseTablesWindow()
		{
			Messenger.Default.Send(new CloseDiagramWindowMessage(this));
		}

		public void ClearSelectedItems()
		{
			// Any ChangedSelection calls made while clearing are held back and run once at
			// EndUpdateSelection.
			BeginUpdateSelection();
			foreach (var item in Tables)
			{
				item.IsSelected = false;
			}
			EndUpdateSelection();
		}

		private void ChooseTables()
		{
			// Closes any open chooser for this diagram before showing a new one.
			CloseChooseTablesWindow();
			Injecting.Dialog.ShowChooseDiagramWindows(this);
		}

		public override string Extension => "dia";

		public override string GeneratedPrefix => "Diagram";

		public override void ReloadProjectItemsViewModel()
		{
			MainWindowModel.Instance.FilesViewModel.Reload();
		}

		protected override string DialogFilter => "Diagrams (*.dia)|*.dia";

		public override string Image => "/Images/diagramsmall.png";

		protected override ContentBasedProjectItem CreateProjectItem()
		{
			return new DiagramProjectItem(DatabaseProject.Instance);
		}

		bool HasTable(NameWithSchema table)
		{
			return Tables.Any(t => t.FullName == table);
		}

		DiagramTable GetTable(NameWithSchema table)
		{
			return Tables.FirstOrDefault(t => t.FullName == table);
		}

		public void AddTables(IEnumerable<TableAppObject> tables, Point? pt = null)
		{
			AddTables(tables.Select(t => t.FullName), pt);
		}

		/// <summary>
		/// Only the first newly added table takes pt, which is reset after it, and tables given a
		/// point are not sent for automatic placement. Example: pt=(10,20) and [A, A, B] with none
		/// present. A goes to (10,20), the second A is skipped by HasTable, and B is added without
		/// a position, so PlaceDiagramTablesMessage carries [B]. If the first name is already
		/// present, pt is kept for the next new table.
		/// </summary>
		public void AddTables(IEnumerable<NameWithSchema> tables, Point? pt = null)
		{
			List<NameWithSchema> added = new List<NameWithSchema>();
			foreach (var table in tables)
			{
				if (!HasTable(table))
				{
					DoAddTable(table, pt);
					if (!pt.HasValue)
						added.Add(table);
					pt = null;
				}
			}
			ChangedGraph();
			Modify();
			NotifyChangedTables();

			if (added.Count > 0)
			{
				Messenger.Default.Send(new PlaceDiagramTablesMessage(this, added));
			}
		}

		private void NotifyChangedTables()
		{
			_availableTableNames = null;
			_tableNamesInDiagram = null;
			NotifyChanged(nameof(AvailableTableNames));
			NotifyChanged(nameof(TableNamesInDiagram));
		}

		void DoAddTable(NameWithSchema table, Point? pt = null)
		{
			// dt is added to Tables before references are linked, so DoAddReference finds it
			// through HasTable, including for self-references. If FillFromDatabase leaves
			// Structure null, the table is kept without edges.
			DiagramTable dt = new DiagramTable(this);
			dt.FullName = table;
			if (pt.HasValue)
			{
				dt.Left = pt.Value.X;
				dt.Top = pt.Value.Y;
			}
			dt.FillFromDatabase();
			Tables.Add(dt);
			if (dt.Structure == null)
			{
				return;
			}
			// DoAddReference drops any outgoing key whose target table is not in the diagram.
			foreach (ForeignKeyInfo fk in dt.Structure.ForeignKeys)
			{
				DoAddReference(fk);
			}
			// Incoming references are also linked here, so other tables that point at the new one
			// get their edges; a reference to itself was linked as outgoing.
			foreach (ForeignKeyInfo fk in dt.Structure.GetReferences())
			{
				if (fk.OwnerTable.FullName != table)
					DoAddReference(fk);
			}
		}

		void DoRemoveTable(DiagramTable table)
		{
			Tables.Remove(table);
			// Copies are iterated because DoRemoveReference removes from these same lists. A
			// self-reference is removed in the first loop, so the second copy no longer holds it.
			foreach (DiagramReference reference in new List<DiagramReference>(table.RefsAsFrom))

			{
				DoRemoveReference(reference);
			}

			foreach (DiagramReference reference in new List<DiagramReference>(table.RefsAsTo))

			{
				DoRemoveReference(reference);
			}

		}

		/// <summary>
		/// Unlinks the edge from all three lists that hold it.
		/// </summary>
		void DoRemoveReference(DiagramReference tref)
		{
			References.Remove(tref);
			tref.FromTable.RefsAsFrom.Remove(tref);
			tref.ToTable.RefsAsTo.Remove(tref);
		}

		private void RemoveTables()
		{
			var removing = Tables.Where(t => t.IsSelected).ToList();
			RemoveTables(removing);
		}

		public void RemoveTables(IEnumerable<NameWithSchema> removing)
		{
			// Names not present in the diagram are dropped.
			List<DiagramTable> tables = removing.Select(r => Tables.FirstOrDefault(t => t.FullName == r)).Where(t => t != null).ToList();
			RemoveTables(tables);

		}

		public void RemoveTables(IEnumerable<DiagramTable> removing)
		{
			foreach (var table in removing)
			{
				DoRemoveTable(table);
			}
			ChangedGraph();
			Modify();
			NotifyChangedTables();
		}

		void DoAddReference(ForeignKeyInfo fk)
		{
			// Skips keys with either end outside the diagram, so edges only connect shown tables.
			if (!HasTable(fk.RefTable.FullName))
			{
				return;
			}
			if (!HasTable(fk.OwnerTable.FullName))
			{
				return;
			}
			DiagramTable fromt = GetTable(fk.OwnerTable.FullName);
			DiagramTable tot = GetTable(fk.RefTable.FullName);
			DiagramReference diagref = new DiagramReference(this, fromt, tot);
			fromt.RefsAsFrom.Add(diagref);
			tot.RefsAsTo.Add(diagref);
			References.Add(diagref);
			ChangedGraph();
		}

		private void ChangedGraph()
		{
			// Clears the cached graph and notifies Graph. Any exception raised during notification
			// is swallowed, so the add or remove step that called this carries on.
			_graph = null;
			try
			{
				NotifyChanged(nameof(Graph));
			}
			catch (Exception)
			{
			}
		}

		private DiagramGraph BuildGraph()
		{
			DiagramGraph graph = new DiagramGraph(this);
			foreach (var table in Tables)
			{
				graph.AddVertex(table);
			}
			foreach (var reference in References)
			{
				graph.AddEdge(reference);
			}

			return graph;
		}

		/// <summary>
		/// Recomputed from Tables on every read.
		/// </summary>
		public List<DiagramTable> SelectedItems => Tables.Where(x => x.IsSelected).ToList();

		/// <summary>
		/// Only table properties and the layout algorithm are written. References are rebuilt from
		/// the database on load.
		/// </summary>
		public override string GetEditorText()
		{
			XmlDocument doc = XmlTool.CreateDocument("Diagram");
			foreach (var table in Tables)
			{
				XmlTool.SaveProperties(table, XmlTool.AddChild(doc.DocumentElement, "Table"));
			}

			XmlTool.AddChild(doc.DocumentElement, "LayoutAlgorithm").InnerText = SelectedLayoutAlgorithm;

			StringWriter stringWriter = new StringWriter();
			doc.Save(stringWriter);
			return stringWriter.ToString();
		}

		/// <summary>
		/// If no LayoutAlgorithm element exists, the current selection is kept. Unmodify runs
		/// before references are loaded, and that pass uses DoAddReference, which never calls
		/// Modify, so a freshly loaded diagram stays unmodified.
		/// </summary>
		public override void SetEditorText(string value)
		{
			Tables.Clear();
			References.Clear();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(value);
			foreach (XmlElement el in doc.SelectNodes("/Diagram/Table"))
			{
				DiagramTable tbl = new DiagramTable(this);
				XmlTool.LoadProperties(tbl, el);
				Tables.Add(tbl);
			}
			var alg = XmlTool.FindElement(doc.DocumentElement, "LayoutAlgorithm");
			if (alg != null)
			{
				SelectedLayoutAlgorithm = alg.InnerText;
			}
			Unmodify();
			LoadTableContent();
			ChangedGraph();
		}

		void RemoveTableContent()
		{
			References.Clear();
			foreach (var table in Tables)
			{
				table.ClearContent();
			}
		}

		/// <summary>
		/// Only outgoing keys are read here. Every table is already in Tables, so each key between
		/// two shown tables is found once, from its owner.
		/// </summary>
		void LoadTableContent()
		{
			foreach (var table in Tables)
			{
				table.FillFromDatabase();
				if (table.Structure != null)
				{
					foreach (var fk in table.Structure.ForeignKeys)
					{
						DoAddReference(fk);
					}
				}
			}
		}

		/// <summary>
		/// Keeps the table list and stored properties but drops references and per-table content,
		/// then refills both from the current structure.
		/// </summary>
		private void ReloadFromDatabase()
		{
			RemoveTableContent();
			LoadTableContent();
			ChangedGraph();
			NotifyChangedTables();
		}

		/// <summary>
		/// A diagram with no FileName has no content key.
		/// </summary>
		public override string GetContentKey(bool includeConnection)
		{
			if (FileName != null)
			{
				return CreateContentKey(includeConnection, "diagram", "file", FileName);
			}
			return null;
		}

		public void AddAllTables()
		{
			AddTables(DatabaseConnection.CurrentStructure.Tables.Select(t => t.FullName), null);
		}

		public void RemoveAllTables()
		{
			// The lists are cleared directly, without unlinking each table, since every table
			// leaves the diagram.
			Tables.Clear();
			References.Clear();
			ChangedGraph();
			Modify();
			NotifyChangedTables();
		}

		bool _updatingSelecting = false;
		bool _updatedSelectingInBatch = false;
		/// <summary>
		/// Inside a Begin/EndUpdateSelection batch, this only records that a change happened.
		/// Otherwise it publishes the selected tables' app objects, with nulls dropped, to the
		/// global selection. It then notifies TableHeaderColor, which depends on the selection.
		/// </summary>
		public void ChangedSelection()
		{
			if (_updatingSelecting)
			{
				_updatedSelectingInBatch = true;
				return;
			}
			GlobalAppObjectSelection.SetItems(SelectedItems.Select(i => i.AppObject).Where(i => i != null));
			NotifyChanged(nameof(TableHeaderColor));
		}

		/// <summary>
		/// Batches do not nest: a second Begin resets the pending flag, and the first End closes
		/// the batch.
		/// </summary>
		public void BeginUpdateSelection()
		{
			_updatingSelecting = true;
			_updatedSelectingInBatch = false;
		}

		public void EndUpdateSelection()
		{
			_updatingSelecting = false;
			if (_updatedSelectingInBatch)
				ChangedSelection();
			_updatedSelectingInBatch = false;
		}

		/// <summary>
		/// Reading gives the first selected table's color, or "Transparent" with no selection.
		/// Setting applies to every selected table and does nothing when none is selected.
		/// </summary>
		public string TableHeaderColor
		{
			get
			{
				if (!SelectedItems.Any())
				{
					return "Transparent";
				}
				return SelectedItems[0].HeaderColor;
			}
			set
			{
				foreach (var item in SelectedItems)
				{
					item.HeaderColor = value;
				}
			}
		}

	}
}
