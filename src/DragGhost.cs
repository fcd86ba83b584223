using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Dorvoza
{
    /// <summary>
    /// The faded copy of a camera tile that follows the pointer while the tile is dragged to the
    /// trash box; Position is the pointer's position in the window.
    /// </summary>
    public class DragGhost : Adorner
    {
        private readonly Rectangle m_Ghost;
        private readonly Point m_Offset;
        private AdornerLayer m_Layer;
        private Point m_Position;

        /// <param name="offset">where the pointer holds the tile, relative to the tile</param>
        public DragGhost(ListViewItem item, double opacity, Point offset) : base(item)
        {
            m_Offset = offset;
            m_Position = offset;
            m_Ghost = new Rectangle()
            {
                Width = item.RenderSize.Width,
                Height = item.RenderSize.Height,
                Fill = new VisualBrush(item),
                Opacity = opacity,
            };
            AddVisualChild(m_Ghost);
            IsHitTestVisible = false;
        }

        public Point Position
        {
            get { return m_Position; }
            set
            {
                var window = Window.GetWindow(AdornedElement);
                m_Position = (window == null) ? value : window.TranslatePoint(value, AdornedElement);
                if (m_Layer != null) m_Layer.Update(AdornedElement);
            }
        }

        /// <summary>
        /// Shows the ghost in the adorner layer that holds the given element.
        /// </summary>
        public void Show(UIElement element)
        {
            m_Layer = AdornerLayer.GetAdornerLayer(element);
            if (m_Layer != null) m_Layer.Add(this);
        }

        public void Remove()
        {
            if (m_Layer != null) m_Layer.Remove(this);
            m_Layer = null;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            m_Ghost.Measure(constraint);
            return m_Ghost.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            m_Ghost.Arrange(new Rect(m_Ghost.DesiredSize));
            return finalSize;
        }

        protected override int VisualChildrenCount { get { return 1; } }

        protected override Visual GetVisualChild(int index)
        {
            return m_Ghost;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var group = new GeneralTransformGroup();
            group.Children.Add(base.GetDesiredTransform(transform));
            group.Children.Add(new TranslateTransform(m_Position.X - m_Offset.X, m_Position.Y - m_Offset.Y));
            return group;
        }
    }
}
