// Stand-in for the GraphSharp graph layout controls (not available): vertices as plain controls on a panel, edges drawn as lines, relayout by the GraphShape algorithm LayoutAlgorithmType names (a grid for a name GraphShape lacks).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GraphShape.Algorithms.Layout;
using GraphShape.Algorithms.OverlapRemoval;
using QuikGraph;

namespace GraphSharp.Controls
{
    public class VertexControl : ContentControl
    {
    }

    public static class GraphElementBehaviour
    {
        public static readonly RoutedEvent HighlightEvent = EventManager.RegisterRoutedEvent("Highlight", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GraphElementBehaviour));

        public static readonly RoutedEvent UnhighlightEvent = EventManager.RegisterRoutedEvent("Unhighlight", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GraphElementBehaviour));

        public static void AddHighlightHandler(DependencyObject d, RoutedEventHandler handler) => ((UIElement)d).AddHandler(HighlightEvent, handler);

        public static void AddUnhighlightHandler(DependencyObject d, RoutedEventHandler handler) => ((UIElement)d).AddHandler(UnhighlightEvent, handler);
    }

    public class GraphLayout<TVertex, TEdge, TGraph> : Panel
        where TVertex : class
        where TEdge : IEdge<TVertex>
        where TGraph : class, IBidirectionalGraph<TVertex, TEdge>
    {
        public static readonly DependencyProperty GraphProperty = DependencyProperty.Register("Graph", typeof(TGraph), typeof(GraphLayout<TVertex, TEdge, TGraph>),
            new PropertyMetadata((d, e) => ((GraphLayout<TVertex, TEdge, TGraph>)d).OnGraphChanged()));

        const double Spacing = 40;
        readonly Dictionary<TVertex, VertexControl> _controls = new Dictionary<TVertex, VertexControl>();
        readonly Dictionary<TVertex, Point> _positions = new Dictionary<TVertex, Point>();
        readonly HashSet<TVertex> _semiHighlighted = new HashSet<TVertex>();
        TVertex _highlighted;
        TVertex _dragged;
        Point _dragStart;
        protected bool _setPositionEnabled;

        public static readonly DependencyProperty LayoutAlgorithmTypeProperty = DependencyProperty.Register("LayoutAlgorithmType", typeof(string), typeof(GraphLayout<TVertex, TEdge, TGraph>));

        public string LayoutAlgorithmType
        {
            get => (string)GetValue(LayoutAlgorithmTypeProperty);
            set => SetValue(LayoutAlgorithmTypeProperty, value);
        }

        public TGraph Graph
        {
            get => (TGraph)GetValue(GraphProperty);
            set => SetValue(GraphProperty, value);
        }

        public IDictionary<TVertex, Point> GetRelativePositions() => _controls.Keys.ToDictionary(v => v, GetPosition);

        public void LoadPositions(Dictionary<TVertex, Point> positions)
        {
            foreach (var pair in positions)
                _positions[pair.Key] = pair.Value;
            InvalidateMeasure();
            InvalidateVisual();
        }

        /// <summary>
        /// Runs the layout at once on the calling thread, so vertices jump straight to their new
        /// places; GraphSharp's own layout can be computed asynchronously and animated.
        /// </summary>
        public void Relayout()
        {
            if (Graph == null)
                return;
            if (!_setPositionEnabled)
            {
                RaiseLoadPositions();
                return;
            }
            // The grid is the start of the algorithm (GraphShape's own random start lets the FR
            // algorithms put vertices on one point and give NaN) and the layout when it fails.
            var vertices = _controls.Keys.ToList();
            var grid = new Dictionary<TVertex, Point>();
            var sizes = new Dictionary<TVertex, GraphShape.Size>();
            int columns = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(vertices.Count)));
            double x = 0, y = 0, rowHeight = 0;
            for (int i = 0; i < vertices.Count; i++)
            {
                if (i > 0 && i % columns == 0)
                {
                    x = 0;
                    y += rowHeight + Spacing;
                    rowHeight = 0;
                }
                var control = _controls[vertices[i]];
                control.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                grid[vertices[i]] = new Point(x, y);
                sizes[vertices[i]] = new GraphShape.Size(control.DesiredSize.Width, control.DesiredSize.Height);
                x += control.DesiredSize.Width + Spacing;
                rowHeight = Math.Max(rowHeight, control.DesiredSize.Height);
            }
            var factory = new StandardLayoutAlgorithmFactory<TVertex, TEdge, TGraph>();
            // GraphShape's factory offers no EfficientSugiyama algorithm, so that name runs
            // GraphShape's Sugiyama algorithm instead of GraphSharp's own.
            string name = LayoutAlgorithmType == "EfficientSugiyama" ? "Sugiyama" : LayoutAlgorithmType;
            if (name != null && vertices.Count > 0 && factory.IsValidAlgorithm(name))
            {
                var start = grid.ToDictionary(p => p.Key, p => new GraphShape.Point(p.Value.X + sizes[p.Key].Width / 2, p.Value.Y + sizes[p.Key].Height / 2));
                var algorithm = factory.CreateAlgorithm(name, new LayoutContext<TVertex, TEdge, TGraph>(Graph, start, sizes, LayoutMode.Simple), null);
                algorithm.Compute();
                var rects = algorithm.VerticesPositions.ToDictionary(p => p.Key, p => new GraphShape.Rect(p.Value.X - sizes[p.Key].Width / 2, p.Value.Y - sizes[p.Key].Height / 2, sizes[p.Key].Width, sizes[p.Key].Height));
                if (factory.NeedOverlapRemoval(name))
                    new FSAAlgorithm<TVertex>(rects, new OverlapRemovalParameters()).Compute();
                if (rects.Count == vertices.Count && rects.Values.All(r => IsFinite(r.Left) && IsFinite(r.Top)))
                {
                    double left = rects.Values.Min(r => r.Left), top = rects.Values.Min(r => r.Top);
                    foreach (var pair in rects)
                        RaiseVertexPositionChanged(pair.Key, new Point(pair.Value.Left - left, pair.Value.Top - top));
                    return;
                }
            }
            foreach (var pair in grid)
                RaiseVertexPositionChanged(pair.Key, pair.Value);
        }

        static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);

        public bool IsHighlightedVertex(TVertex vertex) => vertex != null && vertex == _highlighted;

        public bool IsSemiHighlightedVertex(TVertex vertex) => vertex != null && _semiHighlighted.Contains(vertex);

        protected virtual void RaiseVertexPositionChanged(object model, Point position)
        {
            if (model is TVertex vertex)
            {
                _positions[vertex] = position;
                InvalidateMeasure();
                InvalidateVisual();
            }
        }

        protected virtual void RaiseLoadPositions()
        {
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0, height = 0;
            foreach (var pair in _controls)
            {
                pair.Value.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var position = GetPosition(pair.Key);
                width = Math.Max(width, position.X + pair.Value.DesiredSize.Width);
                height = Math.Max(height, position.Y + pair.Value.DesiredSize.Height);
            }
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (var pair in _controls)
                pair.Value.Arrange(new Rect(GetPosition(pair.Key), pair.Value.DesiredSize));
            return finalSize;
        }

        /// <summary>
        /// Edges here are plain gray one-pixel lines between vertex centres; GraphSharp gives each
        /// edge an EdgeControl child, so edge styles and templates have no effect in this stub.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (Graph == null)
                return;
            var pen = new Pen(Brushes.Gray, 1);
            foreach (var edge in Graph.Edges)
            {
                if (_controls.ContainsKey(edge.Source) && _controls.ContainsKey(edge.Target))
                    dc.DrawLine(pen, Center(edge.Source), Center(edge.Target));
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_dragged == null)
                return;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _dragged = null;
                return;
            }
            var point = e.GetPosition(this);
            var old = GetPosition(_dragged);
            RaiseVertexPositionChanged(_dragged, new Point(Math.Max(0, old.X + point.X - _dragStart.X), Math.Max(0, old.Y + point.Y - _dragStart.Y)));
            _dragStart = point;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            _dragged = null;
        }

        void OnGraphChanged()
        {
            Children.Clear();
            _controls.Clear();
            _highlighted = null;
            _semiHighlighted.Clear();
            if (Graph != null)
            {
                foreach (var vertex in Graph.Vertices)
                {
                    var control = new VertexControl { DataContext = vertex, Content = vertex };
                    control.MouseEnter += (s, e) => Highlight(vertex, control);
                    control.MouseLeave += (s, e) => Unhighlight(control);
                    control.PreviewMouseLeftButtonDown += (s, e) =>
                    {
                        _dragged = vertex;
                        _dragStart = e.GetPosition(this);
                    };
                    _controls[vertex] = control;
                    Children.Add(control);
                }
            }
            Relayout();
            InvalidateVisual();
        }

        void Highlight(TVertex vertex, VertexControl control)
        {
            _highlighted = vertex;
            _semiHighlighted.Clear();
            _semiHighlighted.UnionWith(Graph.InEdges(vertex).Select(e => e.Source).Concat(Graph.OutEdges(vertex).Select(e => e.Target)));
            _semiHighlighted.Remove(vertex);
            control.RaiseEvent(new RoutedEventArgs(GraphElementBehaviour.HighlightEvent, control));
        }

        void Unhighlight(VertexControl control)
        {
            _highlighted = null;
            _semiHighlighted.Clear();
            control.RaiseEvent(new RoutedEventArgs(GraphElementBehaviour.UnhighlightEvent, control));
        }

        Point GetPosition(TVertex vertex) => _positions.TryGetValue(vertex, out var position) ? position : new Point();

        Point Center(TVertex vertex)
        {
            var position = GetPosition(vertex);
            var size = _controls[vertex].RenderSize;
            return new Point(position.X + size.Width / 2, position.Y + size.Height / 2);
        }
    }
}
