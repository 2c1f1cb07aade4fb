/*
 * Message types passed through the messenger, each naming the diagram or query design model a
 * request concerns so a recipient can act on it. RenderDiagramMessage carries a Bitmap that a
 * recipient fills and the sender reads back after sending. The table lists in the placement
 * messages are copied with ToList at construction, so later changes to the source sequence do not
 * reach the message.
 */
using TeldaVan.Core.QueryDesign;
using System.Collections.Generic;
using System.Linq;
using DbShell.Driver.Common.Structure;
using System.Windows.Media.Imaging;
namespace TeldaVan.Core.Diagrams
{
	public class QueryDesignPlaceReferencesMessage
	{
		public QueryDesignSubqueryModel Diagram;

		public QueryDesignPlaceReferencesMessage(QueryDesignSubqueryModel diagram)
		{
			this.Diagram = diagram;
		}
	}

	public class RenderDiagramMessage
	{
		/// <summary>
		/// Stays null until a recipient renders the diagram. DiagramViewModel writes no image when
		/// it is still null.
		/// </summary>
		public RenderTargetBitmap Bitmap;
		public DiagramViewModel Diagram;
		public RenderDiagramMessage(DiagramViewModel diagram)
		{
			Diagram = diagram;
		}
	}

	public class RelayoutDiagramMessage
	{
		public DiagramViewModel Diagram;
		public RelayoutDiagramMessage(DiagramViewModel diagram)
		{
			Diagram = diagram;
		}
	}

	public class CloseDiagramWindowMessage
	{
		public DiagramViewModel Diagram;
		public CloseDiagramWindowMessage(DiagramViewModel diagram)
		{
			this.Diagram = diagram;
		}
	}

	public class PlaceQueryDesignTablesMessage
	{
		public QueryDesignSubqueryModel QueryDesign;
		public List<QueryDesignTable> Tables;

		public PlaceQueryDesignTablesMessage(QueryDesignSubqueryModel queryDesign, IEnumerable<QueryDesignTable> tables)
		{
			this.QueryDesign = queryDesign;
			this.Tables = tables.ToList();
		}
	}

	public class PlaceDiagramTablesMessage
	{
		public DiagramViewModel Diagram;
		public List<NameWithSchema> Tables;
		public PlaceDiagramTablesMessage(DiagramViewModel diagram, IEnumerable<NameWithSchema> tables)
		{
			this.Diagram = diagram;
			this.Tables = tables.ToList();
		}
	}
}
